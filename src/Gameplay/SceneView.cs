/*
 * Runs the in-match screen of the gameplay scene. Awake finds every UI reference in the scene
 * hierarchy by child name and child index, and registers the instance as SceneControl.sceneView.
 * Start then applies the skin for the current game mode, fills in both player profiles and hooks
 * up the lane buttons. Other gameplay code calls the public methods through that static field to
 * show the next-sheep queue, the lane cooldown fill, emoji bubbles and lane-selection effects.
 * Each of those methods reads the arrays that AssignObject fills, so it depends on the hierarchy
 * keeping the child order used there.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using Facebook.Unity;
using UnityEngine;
using UnityEngine.UI;

namespace Gameplay
{
    public class SceneView : MonoBehaviour
    {
        [HideInInspector]
        public GameObject bg;

        [HideInInspector]
        public Button[] createSheep1_Btn = new Button[4];

        [HideInInspector]
        public Transform[] posSpawnPlayer1 = new Transform[4];

        [HideInInspector]
        public Transform[] posSpawnPlayer2 = new Transform[4];

        [HideInInspector]
        public Transform[] nextSheepPlayer = new Transform[2];

        [HideInInspector]
        public EffectSpawnSheep[] spawnEffect = new EffectSpawnSheep[2];

        [HideInInspector]
        public GameObject[] profile = new GameObject[2];

        [HideInInspector]
        public GameObject emojiBtn;

        [HideInInspector]
        public Image[] avatarPlayer = new Image[2];

        [HideInInspector]
        public Text[] namePlayer = new Text[2];

        [HideInInspector]
        public Transform coolDown;

        [HideInInspector]
        public GameObject[] chatBox = new GameObject[2];

        [HideInInspector]
        public HealthControl[] healthControl = new HealthControl[2];

        [HideInInspector]
        public SelectLaneEffect selectLane;

        [HideInInspector]
        public Image ready;

        public string nameCompetitor = "";

        /// <summary>
        /// One pending hide coroutine per side: index 0 is the local player and index 1 the
        /// opponent. ShowEmoji keeps the handle so that a repeated emoji can stop the older timer
        /// before starting its own.
        /// </summary>
        private Coroutine[] emojiCorou = new Coroutine[2];

        /// <summary>
        /// Set by DisplayInforPlayersInGame. Under Facebook login, an empty string means no
        /// opponent id is known, and the default name and avatar are shown.
        /// </summary>
        public string idCompetitor;
        /// <summary>
        /// Filled only when the Graph picture request succeeds; until then it keeps its previous
        /// value.
        /// </summary>
        public Sprite avatarcompetitor;

        /// <summary>
        /// The first SceneView to wake takes the static slot. Any later one has its GameObject
        /// destroyed.
        /// </summary>
        private void Awake()
        {
            if (SceneControl.sceneView == null)
            {
                SceneControl.sceneView = this;
            }
            else
            {
                Destroy(gameObject);
            }
            AssignObject();
        }

        void Start()
        {
            SetUpStartGame();
            AddEventGamePlayBtn();
            Master.musicManager.PlayGameplayMusic();
        }

        /// <summary>
        /// The first four children of "Lane" must be the lane buttons, because they are read by
        /// index. Under "cool down", child 0 holds the ClockManager used by CoolDownLane and child
        /// 1 holds the SelectLaneEffect.
        /// </summary>
        void AssignObject()
        {
            bg = Master.GetChildByName(gameObject, "Background");
            emojiBtn = Master.GetChildByName(bg, "Emoji btn");
            GameObject lane = Master.GetChildByName(bg, "Lane");
            coolDown = Master.GetChildByName(lane, "cool down").transform;
            selectLane = coolDown.GetChild(1).GetComponent<SelectLaneEffect>();
            spawnEffect[0] = Master.GetChildByName(lane, "Spawn effect 1").GetComponent<EffectSpawnSheep>();
            spawnEffect[1] = Master.GetChildByName(lane, "Spawn effect 2").GetComponent<EffectSpawnSheep>();

            for (int i = 0; i < createSheep1_Btn.Length; i++)
            {
                createSheep1_Btn[i] = lane.transform.GetChild(i).GetComponent<Button>();
            }
            GameObject player = Master.GetChildByName(bg, "Player");
            GameObject[] boardPlayer = new GameObject[] {
                Master.GetChildByName(player, "Player 1"),
                Master.GetChildByName(player, "Player 2")
            };
            healthControl[0] = Master.GetChildByName(boardPlayer[0], "Heal colli").GetComponent<HealthControl>();
            healthControl[1] = Master.GetChildByName(boardPlayer[1], "Heal colli").GetComponent<HealthControl>();
            GameObject sheepSpawnPos1 = Master.GetChildByName(player, "Sheep spawn pos 1");
            GameObject sheepSpawnPos2 = Master.GetChildByName(player, "Sheep spawn pos 2");
            // The loop count comes from the first spawn parent. Both spawn parents therefore need
            // at least that many children, and at most four, to fit the arrays.
            for (int i = 0; i < sheepSpawnPos1.transform.childCount; i++)
            {
                posSpawnPlayer1[i] = sheepSpawnPos1.transform.GetChild(i);
                posSpawnPlayer2[i] = sheepSpawnPos2.transform.GetChild(i);
            }
            // Each profile's children are read by position: 0 is the background that
            // SetUpStartGame reskins, 1 the avatar, 2 the chat box and 3 the name text.
            for (int i = 0; i < 2; i++)
            {
                nextSheepPlayer[i] = Master.GetChildByName(boardPlayer[i], "Sheep next").transform;
                profile[i] = Master.GetChildByName(boardPlayer[i], "profile");
                avatarPlayer[i] = profile[i].transform.GetChild(1).GetComponent<Image>();
                chatBox[i] = profile[i].transform.GetChild(2).gameObject;
                namePlayer[i] = profile[i].transform.GetChild(3).GetComponent<Text>();
            }
            ready = Master.GetChildByName(gameObject, "Ready").GetComponent<Image>();

        }

        void AddEventGamePlayBtn()
        {
            // Copying i into index gives each listener its own lane value. Every button reports
            // player 0, because these buttons belong to the local player.
            for (int i = 0; i < createSheep1_Btn.Length; i++)
            {
                int index = i;
                createSheep1_Btn[index].onClick.AddListener(() => OnClickChooseLaneBtn(0, index));
            }
        }

        /// <summary>
        /// Each play mode fills in the opponent differently. Random online mode defers it until
        /// Master.playerNetwork raises gameIsReady. AI mode uses databaseManager.iDRandom. Friend
        /// mode uses the id of the other side of the room.
        /// </summary>
        void SetUpStartGame()
        {
            coolDown.gameObject.SetActive(false);
            switch (Master.general.playMode)
            {
                case PLAYMODE.PLAYWITHRANDOM:
                    GameAnalyticsSDK.GameAnalytics.NewProgressionEvent(GameAnalyticsSDK.GAProgressionStatus.Start, "RandomModeWithPlayer");
                    Master.playerNetwork.gameIsReady += OnGameReady;
                    break;
                case PLAYMODE.AI:
                    GameAnalyticsSDK.GameAnalytics.NewProgressionEvent(GameAnalyticsSDK.GAProgressionStatus.Start, "RandomModeWithAI");
                    DisplayInforPlayersInGame(Master.databaseManager.iDRandom);
                    break;
                case PLAYMODE.PLAYWITHFRIEND:
                    GameAnalyticsSDK.GameAnalytics.NewProgressionEvent(GameAnalyticsSDK.GAProgressionStatus.Start, "FbMode");
                    // The master client shows the stored client id, and the other client shows the
                    // host id.
                    idCompetitor = PhotonNetwork.isMasterClient ? Master.general.currentIdClient : Master.general.currentIdHost;
                    DisplayInforPlayersInGame(idCompetitor);
                    break;
            }
            // Any gameplayMode other than NORMAL maps to skin index 1, so every skin array needs
            // exactly two entries.
            int mode = SceneControl.Instance.gameplayMode == GAMEMODE.NORMAL ? 0 : 1;
            bg.GetComponent<Image>().sprite = Master.gameAsset.bgGameplay[mode];
            for (int i = 0; i < 2; i++)
            {
                // Each side's next-sheep area has a "standing" image under its first slot, and it
                // is reskinned to match the mode.
                Master.GetChildByName(nextSheepPlayer[i].GetChild(0).gameObject, "standing").GetComponent<Image>().sprite = Master.gameAsset.standingPos[mode];
            }
            profile[0].transform.GetChild(0).GetComponent<Image>().sprite = Master.gameAsset.bgPlayer[mode];
            profile[1].transform.GetChild(0).GetComponent<Image>().sprite = Master.gameAsset.bgOpponent[mode];
            emojiBtn.GetComponent<Image>().sprite = Master.gameAsset.btnEmoji[mode];
        }
        /// <summary>
        /// The opponent is the last player in the list whose nickname differs from the local
        /// Facebook user id. For example, if the list is ["A","B"] and the local id is "A", the
        /// opponent is "B". If every nickname matches, name stays "" and the Facebook path shows
        /// the default name.
        /// </summary>
        void OnGameReady()
        {
            PhotonPlayer[] players = PhotonNetwork.playerList;
            string name = "";
            print(players.Length);
            for (int i = 0; i < players.Length; i++)
            {
                print(players[i].NickName);
                if (players[i].NickName != Master.fbManager.idUser)
                {
                    name = players[i].NickName;
                }
            }
            DisplayInforPlayersInGame(name);
        }

        /// <summary>
        /// Enables or disables all four lane buttons together.
        /// </summary>
        public void InteractableChooseHeroBtn(bool bl)
        {
            for (int i = 0; i < createSheep1_Btn.Length; i++)
            {
                createSheep1_Btn[i].interactable = bl;
            }
        }

        /// <summary>
        /// Only plays the miss sound. The side and lane are only printed.
        /// </summary>
        public void DisplayLaneNoAbleSpawn(bool isPlayer1, int lane)
        {
            Master.musicManager.PlaySound("miss");
            print("no spawn" + isPlayer1 + " " + lane);
        }

        /// <summary>
        /// The local queue shows three sheep. The first slot's sheep is child 2 of that slot, and
        /// the next two slots use child 0. listSheepPlayer1 therefore needs at least three entries.
        /// The opponent shows only one upcoming sheep, using DefaultAni instead of the idle
        /// animation.
        /// </summary>
        public void Display3FirstSheep(List<int> listSheepPlayer1, int sheepPlayer2)
        {
            nextSheepPlayer[0].GetChild(0).GetChild(2).GetComponent<SheepAni>().id = listSheepPlayer1[0];
            nextSheepPlayer[0].GetChild(0).GetChild(2).GetComponent<SheepAni>().SheepAnimation(SHEEPANITYPE.IDLE);
            nextSheepPlayer[0].GetChild(1).GetChild(0).GetComponent<SheepAni>().id = listSheepPlayer1[1];
            nextSheepPlayer[0].GetChild(1).GetChild(0).GetComponent<SheepAni>().SheepAnimation(SHEEPANITYPE.IDLE);
            nextSheepPlayer[0].GetChild(2).GetChild(0).GetComponent<SheepAni>().id = listSheepPlayer1[2];
            nextSheepPlayer[0].GetChild(2).GetChild(0).GetComponent<SheepAni>().SheepAnimation(SHEEPANITYPE.IDLE);

            nextSheepPlayer[1].GetChild(0).GetChild(2).GetComponent<SheepAni>().id = sheepPlayer2;
            nextSheepPlayer[1].GetChild(0).GetChild(2).GetComponent<SheepAni>().DefaultAni();
        }

        /// <summary>
        /// Advances the local queue by one step. The front sheep is parked under the fourth slot
        /// container. The sheep in slot 1 jumps forward first, and its callback sends the slot 2
        /// sheep forward. That sheep's callback then reveals the fourth-slot sheep, sets it to
        /// listSheep[2] and jumps it into slot 2. The nested callbacks make the jumps happen one
        /// after another. The opponent side only swaps the single preview to listSheep[0].
        /// </summary>
        public void UpdateListSheep(bool isPlayer1, List<int> listSheep)
        {
            if (isPlayer1)
            {
                SheepAni[] sheep = new SheepAni[4];
                sheep[0] = nextSheepPlayer[0].GetChild(0).GetChild(2).GetComponent<SheepAni>();
                sheep[1] = nextSheepPlayer[0].GetChild(1).GetChild(0).GetComponent<SheepAni>();
                sheep[2] = nextSheepPlayer[0].GetChild(2).GetChild(0).GetComponent<SheepAni>();
                sheep[3] = nextSheepPlayer[0].GetChild(3).GetChild(0).GetComponent<SheepAni>();
                sheep[0].transform.SetParent(nextSheepPlayer[0].GetChild(3), false);
                sheep[1].SheepJumpPos(nextSheepPlayer[0].GetChild(0), () =>
                {
                    sheep[2].SheepJumpPos(nextSheepPlayer[0].GetChild(1), () =>
                    {
                        sheep[3].gameObject.SetActive(true);
                        sheep[3].id = listSheep[2];
                        sheep[3].SheepJumpPos(nextSheepPlayer[0].GetChild(2));
                    });
                });
            }
            else
            {
                nextSheepPlayer[1].GetChild(0).GetChild(2).GetComponent<SheepAni>().id = listSheep[0];
                nextSheepPlayer[1].GetChild(0).GetChild(2).GetComponent<SheepAni>().DefaultAni();
            }
        }

        /// <summary>
        /// Under Facebook login with a known id, two Graph API requests start, and their callbacks
        /// fill the name and the avatar separately when each reply arrives. DisplayInforUser
        /// therefore runs before either reply, and the opponent slot may still show older values
        /// for a while. Each failed request falls back to the default.
        /// </summary>
        void DisplayInforPlayersInGame(string idCompetitor)
        {
            this.idCompetitor = idCompetitor;
            if (Master.general.loginMode == LOGINMODE.FACEBOOK)
            {
                if (idCompetitor == "")
                {
                    namePlayer[1].text = Master.general.defaultName;
                    avatarPlayer[1].sprite = Master.general.defaultAvatar;
                }
                else
                {
                    FB.API(idCompetitor + "?fields=name", HttpMethod.GET, result =>
                    {
                        if (result.Error == null)
                        {
                            nameCompetitor = $"{result.ResultDictionary["name"]}";
                            namePlayer[1].text = nameCompetitor;
                        }
                        else
                        {
                            namePlayer[1].text = Master.general.defaultName;
                            print(result.Error);
                        }
                    });

                    FB.API($"/{idCompetitor}/picture?type=square&height=128&width=128", HttpMethod.GET, result =>
                    {
                        if (result.Error == null)
                        {
                            // The 128x128 rect matches the size asked for in the picture query,
                            // and Vector2.zero puts the pivot at the bottom-left corner.
                            avatarcompetitor = Sprite.Create(result.Texture, new Rect(0, 0, 128, 128), Vector2.zero);
                            avatarPlayer[1].sprite = avatarcompetitor;
                        }
                        else
                        {
                            avatarPlayer[1].sprite = Master.general.defaultAvatar;
                            print(result.Error);
                        }
                    });
                }

            }
            else
            {
                // Without Facebook login, the name comes from databaseManager.nameRandom whatever
                // idCompetitor holds.
                namePlayer[1].text = Master.databaseManager.nameRandom;
                avatarPlayer[1].sprite = Master.general.defaultAvatar;
            }
            DisplayInforUser();
        }

        void DisplayInforUser()
        {
            // The local player always fills slot 0.
            namePlayer[0].text = Master.general.loginMode == LOGINMODE.FACEBOOK ? Master.fbManager.userName : Master.general.defaultName;
            avatarPlayer[0].sprite = Master.general.loginMode == LOGINMODE.FACEBOOK ? Master.fbManager.avatar : Master.general.defaultAvatar;
        }

        /// <summary>
        /// Holds the running cooldown fill so that the next CoolDownLane call can kill it.
        /// Otherwise two tweens would drive the same fill, and the older onDone could still fire.
        /// </summary>
        Tweener tweenCdlane;

        /// <summary>
        /// Restarts the clock, then tweens the cooldown image fill linearly from 1 to 0 over timeCd
        /// seconds. For example, with timeCd 4 the fill reaches 0.5 after 2 seconds. onDone runs
        /// when the tween completes.
        /// </summary>
        public void CoolDownLane(int timeCd, Action onDone = null)
        {
            ClockManager clock = coolDown.GetChild(0).GetComponent<ClockManager>();
            clock.StopClock();
            clock.StartClockDown(timeCd);
            DOTweenManager.KillTween(tweenCdlane);
            tweenCdlane = DOTweenManager.TweenFillImage(coolDown.GetComponent<Image>(), 1, 0, timeCd, () =>
            {
                onDone?.Invoke();
            }, Ease.Linear);
        }

        /// <summary>
        /// Shows that side's chat bubble for 1.5 seconds. A repeated call stops the pending hide
        /// first, so the bubble stays up for a full 1.5 seconds after the latest call.
        /// </summary>
        public void ShowEmoji(bool isPlayer1)
        {
            Master.musicManager.PlayEmojiSound();
            if (isPlayer1)
            {
                if (emojiCorou[0] != null)
                {
                    StopCoroutine(emojiCorou[0]);
                }
                chatBox[0].SetActive(true);
                emojiCorou[0] = StartCoroutine(Master.WaitAndDoIE(1.5f, () => chatBox[0].SetActive(false), false));
            }
            else
            {
                if (emojiCorou[1] != null)
                {
                    StopCoroutine(emojiCorou[1]);
                }
                chatBox[1].SetActive(true);
                emojiCorou[1] = StartCoroutine(Master.WaitAndDoIE(1.5f, () => chatBox[1].SetActive(false), false));
            }
        }

        /// <summary>
        /// When the choice is allowed, the player's spawn effect is moved under the chosen lane
        /// button. For player 0 only, the cooldown indicator also moves into the button's first
        /// child and the selection effect plays. When the choice is refused, only player 0's
        /// selection effect is switched off.
        /// </summary>
        public void SetEffectInLane(int player,int lane,bool able)
        {
            if (able)
            {
                spawnEffect[player].transform.SetParent(createSheep1_Btn[lane].transform, false);
                if (player == 0)
                {
                    coolDown.SetParent(createSheep1_Btn[lane].transform.GetChild(0), false);
                    selectLane.PlayEffect();
                }
            }
            else
            {
                if (player == 0)
                {
                    selectLane.PlayEffect(false);
                }
            }
        }
        /// <summary>
        /// Only the local side hears the select sound. The lane is written to
        /// SceneControl.Instance.laneChoosing only while ableSelectLane is true; otherwise it is
        /// ignored apart from the effect update.
        /// </summary>
        public void OnClickChooseLaneBtn(int player, int lane)
        {
            if (player == 0)
            {
                Master.musicManager.PlaySound("select_land");
            }
            if (SceneControl.Instance.ableSelectLane)
            {
                SceneControl.Instance.laneChoosing[player] = lane;
                SetEffectInLane(player, lane, true);
            }
            else
            {
                SetEffectInLane(player, lane, false);
            }
        }
    }
}
