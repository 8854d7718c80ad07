/*
 * Holds sprite sets and sheep data assigned in the Inspector and registers the first instance on
 * Master.gameAsset, destroying later copies. Most menu and gameplay arrays are created with two
 * slots. StrengthSheep and DameSheep read sheep stats by id from sheepDetail.
 */
using System.Collections.Generic;
using UnityEngine;

public class GameAsset : MonoBehaviour
{

    private void Awake()
    {
        if(Master.gameAsset == null)
        {
            Master.gameAsset = this;
        }
        else
        {
            Destroy(this.gameObject);
        }
    }
    [Header("sprite")]
    public SheepDetail[] sheepDetail = new SheepDetail[4];
    public List<Sprite> readySprite = new List<Sprite>();
    public List<Sprite> arrowSprite = new List<Sprite>();
    public List<Sprite> visiblySprite = new List<Sprite>();
    public List<Sprite> treeSprite = new List<Sprite>();
    public List<Sprite> impactSprite = new List<Sprite>();
    public SoundSprite soundSprite = new SoundSprite();
    public List<Sprite> ledSprite = new List<Sprite>();
    public Sprite[] sendIdSprite = new Sprite[2];

    [Header("sprite mode menu")]
    public Sprite[] bgMenu = new Sprite[2];
    public Sprite[] bgDialog = new Sprite[2];
    public Sprite[] bgSaveList = new Sprite[2];
    public Sprite[] bgInfo = new Sprite[2];

    [Header("sprite mode gameplay")]
    public Sprite[] bgOpponent = new Sprite[2];
    public Sprite[] bgPlayer = new Sprite[2];
    public Sprite[] bgGameplay = new Sprite[2];
    public Sprite[] btnEmoji = new Sprite[2];
    public Sprite[] standingPos = new Sprite[2];
    public Sprite[] winRainbow = new Sprite[2];
    public Sprite[] winStar0 = new Sprite[2];
    public Sprite[] winStar1 = new Sprite[2];
    [Space]
    public Sprite[] effectBg = new Sprite[2];


    /// <summary>
    /// Linear scan by id that returns 0 when no entry matches, a result callers cannot tell apart
    /// from a real strength of 0.
    /// </summary>
    public int StrengthSheep(int id)
    {
        for (int i = 0; i < sheepDetail.Length; i++)
        {
            if (sheepDetail[i].id == id)
            {
                return sheepDetail[i].strength;
            }
        }
        return 0;
    }
    /// <summary>
    /// Same scan as StrengthSheep, returning the dame field, and also 0 when no id matches.
    /// </summary>
    public int DameSheep(int id)
    {
        for (int i = 0; i < sheepDetail.Length; i++)
        {
            if (sheepDetail[i].id == id)
            {
                return sheepDetail[i].dame;
            }
        }
        return 0;
    }
}
