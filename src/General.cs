/*
 * Holds shared settings on Master.general: play and login mode, current ids, panel and button
 * animation timing and ease, and the default name and avatar. The first instance registers in
 * Awake, later copies destroy themselves, and Start resets the modes to friend play and guest
 * login.
 */
using DG.Tweening;
using UnityEngine;

public class General : MonoBehaviour
{
    public PLAYMODE playMode;
    public LOGINMODE loginMode;
    [HideInInspector] public bool isGameplay;
    public string currentIdClient;
    public string currentIdHost;

    [Header("UI setting")]
    public float timeScalePanel;
    public float timeScaleButton;
    public Ease easeTypeUIPanel = Ease.InOutQuad;
    /// <summary>
    /// Declared const so it can serve as the default time argument of LoadSceneManager's methods.
    /// </summary>
    public const float timeLoadBG = 0.3f;

    [Header("Default information")]
    public string defaultName;
    public Sprite defaultAvatar;

    private void Awake()
    {
        if(Master.general == null)
        {
            Master.general = this;
        }
        else
        {
            Destroy(this.gameObject);
        }
    }

    
    private void Start()
    {
        playMode = PLAYMODE.PLAYWITHFRIEND;
        loginMode = LOGINMODE.GUEST;
    }
    

}
