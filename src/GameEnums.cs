/// <summary>
/// Skin of a match; the values index the two-entry sprite arrays of GameAsset.
/// </summary>
public enum GAMEMODE
{
    NORMAL = 0,
    NOEL = 1
}

public enum PLAYMODE
{
    PLAYWITHFRIEND,
    PLAYWITHRANDOM,
    AI
}

public enum LOGINMODE
{
    GUEST,
    FACEBOOK
}

public enum SHEEPANITYPE
{
    IDLE,
    JUMP
}

/// <summary>
/// FREE until a sheep touches another; FIRST leads its chain against the enemy, NOTFIRST follows.
/// </summary>
public enum STATESHEEP
{
    FREE,
    FIRST,
    NOTFIRST
}

public enum LEVELAI
{
    LV1,
    LV2,
    LV3,
    LV4,
    LV5
}

public enum Axis
{
    X,
    Y,
    Z
}

public enum ShakeType
{
    ShakeTypePosition,
    ShakeTypeRotate,
    ShakeTypeScale
}
