/*
 * Holds static references to shared managers, which each register themselves, plus static helpers
 * for delays, repeats, sprite animation, child lookup and weighted random picks. On start it
 * connects to Firebase and Photon. Update then polls until the database is ready and the lobby is
 * connected to master, and then loads nameScene and sets up ads once. Helper coroutines that need
 * a host run on Master.Instance, so that instance must exist before they are used.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Firebase.Database;
using DG.Tweening;
using PUNPackage;
using PUNChat;
using System.Linq;
using UnityEngine.Networking;

public class Master : MonoBehaviour
{
    public static Master Instance {get; private set;}

    public static ChatNetwork chatNetwork;
    public static LobbyNetwork lobbyNetwork;
    public static Firebase.DatabaseManager databaseManager;
    public static FBManager fbManager;
    public static GameAsset gameAsset;
    public static DOTweenManager doTween;
    public static General general;
    public static LoadSceneManager loadSceneManager;
    public static PlayerNetwork playerNetwork;
    public static MusicManager musicManager;
    public static EffectBGControl effectBgControl;
    public static NotiGlobalManager notiGlobalManager;
    public static GoogleAdmobView googleAdmobView;

    public string nameScene;
    private bool loadAble = true;

    void Awake()
    {
        // Singleton pattern
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            Destroy(gameObject);
        }

        // Persist across scenes
        DontDestroyOnLoad(gameObject);
    }

    private void Start()
    {
      // An empty nameScene skips both connections.
      if (nameScene == "") return;
      databaseManager.ConnectFireBase(null);
      if (!PhotonNetwork.connected)
      {
        PhotonNetwork.ConnectUsingSettings(lobbyNetwork.version);
      }
      else
      {
        print("connected fail");
      }
    }

    private void Update()
    {
      // loadAble turns false after the first load, so the scene load and the ad setup happen only
      // once.
      if (!loadAble) return;
      if (databaseManager.isDatabaseReadly && lobbyNetwork.isConnectedToMaster)
      {
        loadSceneManager.LoadScene(nameScene, false, General.timeLoadBG, null);

        googleAdmobView.SetupAds(
          databaseManager.adsInfor.idBannerA,
          databaseManager.adsInfor.idInterstitialA,
          databaseManager.adsInfor.idBannerI,
          databaseManager.adsInfor.idInterstitialI
        );

        loadAble = false;
      }
    }

    public static GameObject GetGameObjectInPrefabs (string path)
    {
      return Resources.Load<GameObject>("Prefabs/" + path);
    }

    public static GameObject GetChildByName(GameObject parent, string childName)
    {
        // Passing true includes inactive children, and the array also contains parent itself. The
        // first name match in this order wins, and null is returned when nothing matches.
        Transform[] allChildren = parent.GetComponentsInChildren<Transform>(true);
        foreach (Transform child in allChildren)
        {
            if (child.gameObject.name == childName) return child.gameObject;
        }

        return null;
    }


    public static IEnumerator WaitForFrame(System.Action action)
    {
      // Runs the action after the current frame has finished rendering.
      yield return new WaitForEndOfFrame();
      action?.Invoke();
    }
    
    public static IEnumerator WaitAndDoIE(float time, System.Action OnComplete = null, bool isRunWithoutTimeScale = false)
    {
        // The real-time branch counts Time.realtimeSinceStartup, so it still finishes while
        // timeScale is 0. It needs Master.Instance as its host, while the other branch waits in
        // scaled time.
        if (isRunWithoutTimeScale)
        {
          yield return Instance.StartCoroutine(WaitForRealSeconds(time));
          OnComplete?.Invoke();
        }
        else
        {
          yield return new WaitForSeconds(time);
          OnComplete?.Invoke();
        }
    }

    private static IEnumerator WaitForRealSeconds(float time)
    {
        float start = Time.realtimeSinceStartup;
        while (Time.realtimeSinceStartup < start + time)
        {
            yield return null;
        }
    }
    
    public static IEnumerator RepeatCall(float timeRate, System.Action action = null, bool isRunWithoutTimeScale = false)
    {
        if (isRunWithoutTimeScale)
        {
          while (true)
          {
              // The action runs at once and then after every wait, until the coroutine is stopped.
              action?.Invoke();
              yield return new WaitForSecondsRealtime(timeRate);
          }
        }
        else
        {
          while (true)
          {
              action?.Invoke();
              yield return new WaitForSeconds(timeRate);
          }
        }
    }

    public static Coroutine[] PlayAnimation(Image image, IEnumerable<Sprite> listSpriteInput, float time, bool isLoop, System.Action onComplete = null, System.Action<int> onUpdate = null)
    {
      // IE[0] holds the top-level coroutine and IE[1] the latest looped pass; StopAnimation stops
      // both.
      Coroutine[] IE = new Coroutine[2];
      var listSprite = listSpriteInput.ToArray();
      // The first frame shows at once and sizes the image, so the sprite list must not be empty.
      image.sprite = listSprite[0];
      image.SetNativeSize();
      if(isLoop)
      {
        // In looping mode, a new pass starts every time seconds of real time, and each pass plays
        // all frames within that period.
        IE[0] = Instance.StartCoroutine(RepeatCall(time, () => 
        {
          IE[1] = DoPlayAnimation(image, listSprite, time, onComplete, onUpdate);
        }, true));
      }
      else
      {
        IE[0] = DoPlayAnimation(image, listSprite, time, onComplete, onUpdate);
      }
      return IE;
    }

    private static Coroutine DoPlayAnimation(Image image, Sprite[] listSprite, float time, System.Action onComplete = null, System.Action<int> onUpdate = null, int count = 0)
    {
      Coroutine IE = null;
      var lengthSprite = listSprite.Length;
      if (image == null) return null;
      // Frame k shows at k·time/length seconds, and one more tick after the last frame calls
      // onComplete. For example, time 0.5 with 5 frames gives 0.1 s per frame and completion at
      // 0.5 s.
      IE = Instance.StartCoroutine(RepeatCall(time / lengthSprite, () => 
      {
        // This branch only runs on a later tick, after StartCoroutine has returned and assigned
        // IE, so the coroutine can stop itself.
        if(count == lengthSprite)
        {
          onComplete?.Invoke();
          Instance.StopCoroutine(IE);
          return;
        }
        if(image == null) return;
        image.sprite = listSprite[count];
        onUpdate?.Invoke(count);
        count++;
      }, true));
      return IE;
    }

    public static void StopAnimation(Coroutine[] corou)
    {
      // Two slots match the array that PlayAnimation returns.
      for (int i = 0; i < 2; i++)
      {
        if(corou[i] != null)
        {
          Instance.StopCoroutine(corou[i]);
        }
      }
    }

    public static T RandomInList<T>(List<T> listRandom)
    {
      // The int Range excludes its upper bound, so the index is 0 to Count-1. The list must not be
      // empty.
      var rd = UnityEngine.Random.Range(0, listRandom.Count);
      return listRandom[rd];
    }

    public static bool RandomRate(int rate)
    {
      // rate is a percentage: 30 is true for 30 of the values 0–99, 100 or more is always true,
      // and 0 or less is never true.
      return UnityEngine.Random.Range(0, 100) < rate;
    }

    public static int RandomRate(List<int> listRate)
    {
      var rndNum = UnityEngine.Random.Range(0, 100);
      // The running sums form half-open bounds. For rates [50,30,20] and a roll of 65, the bounds
      // are 0, 50 and 80, and 65 falls in [50,80), giving 1.
      var listSum = new List<int>{ 0 };

      for (int i = 0; i < listRate.Count; i++)
      {
        listSum.Add(listSum[i] + listRate[i]);
        if (rndNum >= listSum[i] && rndNum < listSum[i+1]) return i;
      }

      // This is reached when the rates add up to no more than the roll; for example, rates summing
      // to 90 with a roll of 95 return 0.
      return 0;
    }

    /// <summary>
    /// Must be started as a coroutine. It reports false when the request returns an error and true
    /// otherwise.
    /// </summary>
    public IEnumerator CheckInternetConnection(System.Action<bool> action)
    {
        WWW www = new WWW("http://google.com");
        yield return www;
        if (www.error != null) 
        {
            action.Invoke(false);
        } 
        else 
        {
            action.Invoke(true);
        }
    }
}
