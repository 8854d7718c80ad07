/*
 * Registers itself on Master, finds its cloud and cover children in Awake, and loads scenes behind
 * a transition. LoadScene chains three steps: EffectLoadScene covers the screen, LoadSceneIE loads
 * the scene through Photon or SceneManager and records its name, then EffectLoadScene uncovers the
 * screen and calls onDone. The covering effect used depends on Master.databaseManager.gameMode,
 * and the root Image blocks input while the screen is covered.
 */
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class LoadSceneManager : MonoBehaviour
{
    /// <summary>
    /// Changes only when LoadSceneIE sees a load reach its activation point; ScalePanel compares it
    /// with "Menu".
    /// </summary>
    public string nameCurrentScene = "BeforeLoad";
    [HideInInspector] public Transform left;
    [HideInInspector] public Transform right;
    [HideInInspector] public Transform down;
    [HideInInspector] public GameObject coverNoel;
    private void Awake()
    {
        if(Master.loadSceneManager == null)
        {
            Master.loadSceneManager = this;
        }
        else
        {
            Destroy(this.gameObject);
        }
        // AssignObject runs after the registration check for every instance, including a copy
        // already scheduled for destruction.
        AssignObject();
    }

    private void Start()
    {
        // The Noel cover begins hidden; EffectLoadScene activates it only for the NOEL covering
        // step.
        coverNoel.SetActive(false);
    }

    private void AssignObject()
    {
        // Each cloud parent is read by EffectLoadScene as child 0, the moving cloud; child 1, its
        // position while covered; and child 2, its position when uncovered.
        left = Master.GetChildByName(this.gameObject, "left cloud bg").transform;
        right = Master.GetChildByName(this.gameObject, "right cloud bg").transform;
        down = Master.GetChildByName(this.gameObject, "down cloud bg").transform;
        coverNoel = Master.GetChildByName(this.gameObject, "cover noel");
    }

    /// <summary>
    /// time defaults to General.timeLoadBG, 0.3 seconds; onDone runs only after the uncovering
    /// effect ends, not when the scene finishes loading.
    /// </summary>
    public void LoadScene(string nameScene, bool isPhoton = false, float time = General.timeLoadBG, System.Action onDone = null)
    {
        EffectLoadScene(true, time, () => {
            StartCoroutine(LoadSceneIE(nameScene, isPhoton, ()=> {
                EffectLoadScene(false, time, onDone);
            }));
        });
    }

    /// <summary>
    /// Unity async loads stop progress at 0.9 until activation. Dividing by 0.9 maps that point to
    /// 1, for example 0.45 becomes 0.5. The check flag makes onDone fire only once, even though the
    /// loop keeps yielding until isDone, and a load already done when first seen still fires it.
    /// </summary>
    public IEnumerator LoadSceneIE(string nameScene, bool isPhoton, System.Action onDone = null)
    {
        // With isPhoton the load goes through PhotonNetwork, otherwise through Unity's
        // SceneManager.
        var operation = isPhoton ? PhotonNetwork.LoadLevelAsync(nameScene) : SceneManager.LoadSceneAsync(nameScene);
        bool check = true;
        while (!operation.isDone || check)
        {
            if (Mathf.Clamp01(operation.progress / 0.9f) == 1 && check)
            {
                check = false;
                //set current scene
                nameCurrentScene = nameScene;
                onDone?.Invoke();
            }
            yield return null;
        }
    }

    public void EffectLoadScene(bool isGoIn, float time = General.timeLoadBG, System.Action onDone = null)
    {
        Master.musicManager.PlaySound("main_scene", false, false, null);
        if (isGoIn)
        {
            // Turning raycastTarget on makes the covering Image block clicks until the uncover
            // step turns it off in its completion callback.
            GetComponent<Image>().raycastTarget = true;
            // A gameMode other than NORMAL or NOEL matches no case, so no tween starts and onDone
            // is never called.
            switch (Master.databaseManager.gameMode)
            {
                case GAMEMODE.NORMAL:
                    // The fade and the left and right clouds run without callbacks; only the down
                    // cloud's completion calls onDone, relying on all four tweens sharing the same
                    // duration.
                    DOTweenManager.TweenFadeImage(this.gameObject, 0, 1, time, null, Ease.InOutQuad);
                    DOTweenManager.TweenMove(left.GetChild(0).gameObject, left.GetChild(2).position, left.GetChild(1).position, time, null, Ease.InOutQuad);
                    DOTweenManager.TweenMove(right.GetChild(0).gameObject, right.GetChild(2).position, right.GetChild(1).position, time, null, Ease.InOutQuad);
                    DOTweenManager.TweenMove(down.GetChild(0).gameObject, down.GetChild(2).position, down.GetChild(1).position, time, ()=> {
                        onDone?.Invoke();
                    }, Ease.InOutQuad);
                    break;
                case GAMEMODE.NOEL:
                    // In NOEL mode only the cover is activated and faded in; the clouds and the
                    // root Image's alpha are left as they are.
                    coverNoel.SetActive(true);
                    DOTweenManager.TweenFadeImage(coverNoel, 0, 1, time, () => {
                        onDone?.Invoke();
                    }, Ease.InOutQuad);
                    break;
            }
        }
        else
        {
            switch (Master.databaseManager.gameMode)
            {
                case GAMEMODE.NORMAL:
                    DOTweenManager.TweenFadeImage(this.gameObject, 1, 0, time, null, Ease.InOutQuad);
                    // Reverses the covering step: each cloud moves from child 1 back to child 2
                    // while the root Image fades out.
                    DOTweenManager.TweenMove(left.GetChild(0).gameObject, left.GetChild(1).position, left.GetChild(2).position, time, null, Ease.InOutQuad);
                    DOTweenManager.TweenMove(right.GetChild(0).gameObject, right.GetChild(1).position, right.GetChild(2).position, time, null, Ease.InOutQuad);
                    DOTweenManager.TweenMove(down.GetChild(0).gameObject, down.GetChild(1).position, down.GetChild(2).position, time, ()=> {
                        // Input is unblocked only once the down cloud has finished moving away.
                        GetComponent<Image>().raycastTarget = false;
                        onDone?.Invoke();
                    }, Ease.InOutQuad);
                    break;
                case GAMEMODE.NOEL:
                    // The cover is deactivated and input unblocked only after its fade-out
                    // completes.
                    DOTweenManager.TweenFadeImage(coverNoel, 1, 0, time, () => {
                        coverNoel.SetActive(false);
                        GetComponent<Image>().raycastTarget = false;
                        onDone?.Invoke();
                    }, Ease.InOutQuad);
                    break;
            }
        }
        
    }
    /// <summary>
    /// AI mode loads Menu directly; in other modes this only leaves the Photon room when inside one
    /// and starts no scene load.
    /// </summary>
    public void LoadGameplayToMenu()
    {
        if (Master.general.playMode == PLAYMODE.AI) //For playmode play with AI
        {
            LoadScene("Menu", false);
        }
        else
        {
            if(PhotonNetwork.inRoom) PhotonNetwork.LeaveRoom();
        }
    }
}
