/*
 * Runs the overlay panels of the gameplay scene: the result panel, the rematch request panel and
 * the exit warning panel. A shared cover panel goes up with each of them. Awake registers the
 * first instance in SceneControl and finds child objects by name. Start hides the panels and picks
 * win sprites by game mode. Button handlers branch on the play mode: AI matches act out the
 * opponent's rematch answer locally, and other modes hand over to SceneControl.sceneViewNetwork.
 * Analytics progression events log a win as 1 and a loss or quit as 0.
 */
using Gameplay;
using GameAnalyticsSDK;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;

public class MenuGameplayManager : MonoBehaviour
{
    [HideInInspector] public GameObject coverPanel;
    [HideInInspector] public GameObject resultPanel;
    [HideInInspector] public GameObject objWin;
    [HideInInspector] public GameObject objLose;
    [HideInInspector] public GameObject youWon;
    [HideInInspector] public GameObject led;
    [HideInInspector] public GameObject playAgainBtn;
    [HideInInspector] public GameObject requestPanel;
    [HideInInspector] public TextMeshProUGUI notiText_Request;
    [HideInInspector] public Transform btnRequestPanel;
    [HideInInspector] public GameObject warningPanel;

    private void Awake()
    {
        // Only the first instance registers itself; any later one is destroyed, though
        // AssignObject still runs in both branches.
        if (SceneControl.menuGameplayManager == null)
        {
            SceneControl.menuGameplayManager = this;
        }
        else
        {
            Destroy(gameObject);
        }
        AssignObject();
    }
    private void Start()
    {
        SetupGame();
        Master.googleAdmobView.DisableBanner();
    }
    /// <summary>
    /// resultPanel and requestPanel are assigned before their own children are searched, so this
    /// order must be kept.
    /// </summary>
    private void AssignObject()
    {
        coverPanel = Master.GetChildByName(this.gameObject, "panel cover");
        resultPanel = Master.GetChildByName(this.gameObject, "Result Panel");
        // The win and lose views are taken by child position, 0 then 1, so reordering the Result
        // Panel's children swaps them.
        objWin = resultPanel.transform.GetChild(0).gameObject;
        objLose = resultPanel.transform.GetChild(1).gameObject;
        playAgainBtn = Master.GetChildByName(resultPanel, "PlayAgain Btn");
        youWon = Master.GetChildByName(objWin, "youwon");
        led = Master.GetChildByName(objWin, "led");
        requestPanel = Master.GetChildByName(this.gameObject, "Request Panel");
        notiText_Request = Master.GetChildByName(requestPanel, "Text Noti").GetComponent<TextMeshProUGUI>();
        btnRequestPanel = Master.GetChildByName(requestPanel, "Btn Panel").transform;
        warningPanel = Master.GetChildByName(this.gameObject, "Warning Panel");
    }
    private void SetupGame()
    {
        resultPanel.SetActive(false);
        requestPanel.SetActive(false);
        warningPanel.SetActive(false);
        // NORMAL uses index 0 of each win sprite array and every other mode uses index 1, so each
        // array needs at least two entries.
        int gameOverIndex = SceneControl.Instance.gameplayMode == GAMEMODE.NORMAL ? 0 : 1;
        Master.GetChildByName(objWin, "win_rainbow").GetComponent<Image>().sprite = Master.gameAsset.winRainbow[gameOverIndex];
        Master.GetChildByName(objWin, "win star 1").GetComponent<Image>().sprite = Master.gameAsset.winStar0[gameOverIndex];
        Master.GetChildByName(objWin, "win star 2").GetComponent<Image>().sprite = Master.gameAsset.winStar1[gameOverIndex];
    }

    /// <summary>
    /// On open the cover is raised at once, while on close it is lowered only inside the callback
    /// given to ScalePanel.
    /// </summary>
    private void DisplayWarningPanel(bool open)
    {
        DOTweenManager.ScalePanel(warningPanel, open, () =>
        {
            if (!open)
            {
                coverPanel.SetActive(false);
            }
        });
        if (open)
        {
            coverPanel.SetActive(true);
        }
    }

    /// <summary>
    /// The asked side reads the rematch request and gets the answer buttons; the asking side waits
    /// for an answer. The cover goes up with the panel.
    /// </summary>
    public void DisplayRequestPlayAgainPanel(bool isRequestedPlayer, bool open = true)
    {
        // When closing, the text, the button row and the cover are left as they are; callers that
        // close this panel deal with the cover themselves.
        if (open)
        {
            notiText_Request.text = isRequestedPlayer ? "Your opponent wants to play again!" : "Waiting for your opponent...";
            btnRequestPanel.gameObject.SetActive(isRequestedPlayer);
            coverPanel.SetActive(true);
        }
        DOTweenManager.ScalePanel(requestPanel, open);
    }

    public void DisplayResultPanel(bool isPlayer1Win)
    {
        // Only a win adds the "youwon" pop, a 0.5 second scale from zero to one with InOutBack
        // easing.
        DOTweenManager.ScalePanel(resultPanel, true, () =>
        {
            if (isPlayer1Win)
            {
                DOTweenManager.TweenScale(youWon, Vector3.zero, Vector3.one, 0.5f, null, DG.Tweening.Ease.InOutBack);
            }

        });
        coverPanel.SetActive(true);
        if (isPlayer1Win)
        {
            Master.musicManager.PlaySound("win");

            objWin.SetActive(true);
            objLose.SetActive(false);
            Master.PlayAnimation(led.GetComponent<Image>(), Master.gameAsset.ledSprite, 0.3f, true);

            // The 1 at the end of these events marks a win; the lose branch below sends 0 for the
            // same three modes, and any other mode logs nothing.
            switch (Master.general.playMode)
            {
                case PLAYMODE.PLAYWITHRANDOM: GameAnalytics.NewProgressionEvent(GAProgressionStatus.Complete, "RandomModeWithPlayer", 1); break;
                case PLAYMODE.AI: GameAnalytics.NewProgressionEvent(GAProgressionStatus.Complete, "RandomModeWithAI", 1); break;
                case PLAYMODE.PLAYWITHFRIEND: GameAnalytics.NewProgressionEvent(GAProgressionStatus.Complete, "FbMode", 1); break;
            }
        }
        else
        {
            Master.musicManager.PlaySound("lose");

            objWin.SetActive(false);
            objLose.SetActive(true);

            switch (Master.general.playMode)
            {
                case PLAYMODE.PLAYWITHRANDOM: GameAnalytics.NewProgressionEvent(GAProgressionStatus.Complete, "RandomModeWithPlayer", 0); break;
                case PLAYMODE.AI: GameAnalytics.NewProgressionEvent(GAProgressionStatus.Complete, "RandomModeWithAI", 0); break;
                case PLAYMODE.PLAYWITHFRIEND: GameAnalytics.NewProgressionEvent(GAProgressionStatus.Complete, "FbMode", 0); break;
            }
        }
        // Start disables the banner, and it is requested again only once a result is shown.
        Master.googleAdmobView.RequestBanner();
    }

    private void CloseResultPanel()
    {
        DOTweenManager.ScalePanel(resultPanel, false, () =>
        {
            coverPanel.SetActive(false);
        });
    }

    public void DisplayPlayAgainBtn(bool show)
    {
        // Scales the button's parent, so the parent must also hold whatever else should appear or
        // hide with it.
        DOTweenManager.ScaleButton(playAgainBtn.transform.parent.gameObject, show);
    }
    public void OnClickCancelPlayAgainBtn()
    {
        Master.musicManager.PlaySoundBtn();
        CloseResultPanel();
        Master.loadSceneManager.LoadGameplayToMenu();
    }
    public void OnClickPlayAgainBtn()
    {
        Master.musicManager.PlaySoundBtn();
        if (Master.general.playMode == PLAYMODE.AI)
        {
            // false shows the waiting text with no answer buttons, as the asking side sees it.
            DisplayRequestPlayAgainPanel(false);
            // Clears AIControl's isRequestAble flag while this simulated rematch is pending.
            AIControl.Instance.isRequestAble = false;
            // After a random 0.5 to 3 second wait, the scene reloads if Master.RandomRate(90)
            // returns true; otherwise the other-player-left path runs.
            StartCoroutine(Master.WaitAndDoIE(UnityEngine.Random.Range(0.5f, 3f), () =>
            {
                if (Master.RandomRate(90))
                {
                    Master.loadSceneManager.LoadScene("Gameplay");
                }
                else
                {
                    Master.playerNetwork.onOtherLeft();
                }
            }));
        }
        else
        {
            SceneControl.sceneViewNetwork.OnClickPlayAgainBtn();
        }
    }
    public void OnClickExitBtn()
    {
        Master.musicManager.PlaySoundBtn();
        // Both HP values above zero mean the match is still going, so a confirmation warning is
        // shown; otherwise the player goes straight to the menu.
        if (SceneControl.Instance.CurrentHp1 > 0 && SceneControl.Instance.CurrentHp2 > 0)
        {
            DisplayWarningPanel(true);
        }
        else
        {
            Master.loadSceneManager.LoadGameplayToMenu();
        }
    }
    public void OnClickAcceptBtn()
    {
        Master.musicManager.PlaySoundBtn();
        // Closes the request panel before loading, for AI and network matches alike.
        DisplayRequestPlayAgainPanel(false);
        if (Master.general.playMode == PLAYMODE.AI)
        {
            Master.loadSceneManager.LoadScene("Gameplay");
        }
        else
        {
            SceneControl.sceneViewNetwork.LoadGame();
        }
    }
    public void OnClickEndGameBtn()
    {
        // Leaving early is logged as a loss (0) in the same events that DisplayResultPanel uses.
        switch (Master.general.playMode)
        {
            case PLAYMODE.PLAYWITHRANDOM: GameAnalytics.NewProgressionEvent(GAProgressionStatus.Complete, "RandomModeWithPlayer", 0); break;
            case PLAYMODE.AI: GameAnalytics.NewProgressionEvent(GAProgressionStatus.Complete, "RandomModeWithAI", 0); break;
            case PLAYMODE.PLAYWITHFRIEND: GameAnalytics.NewProgressionEvent(GAProgressionStatus.Complete, "FbMode", 0); break;
        }
        Master.musicManager.PlaySoundBtn();
        Master.loadSceneManager.LoadGameplayToMenu();
        // The warning panel is closed after the menu load has been started, and the game-number
        // change in the database comes last.
        DisplayWarningPanel(false);
        Master.databaseManager.ChangeGameNumber(false, false);
    }
    public void OnClickResumeBtn()
    {
        Master.musicManager.PlaySoundBtn();
        // Closing through DisplayWarningPanel also lowers the cover, and the match goes on.
        DisplayWarningPanel(false);
    }
}
