/*
 * Runs one match of a two-sided lane game. It keeps each side's health, draws the local side's
 * upcoming sheep from a shuffled bag, and on a repeating timer spawns a sheep for the local side
 * and, once the other side's choice has arrived, for the opponent. Awake and Start must fill the
 * bags and spawn distances before SetupStartGame runs. SetupStartGame plays the ready countdown
 * and then starts the cycle: open lane selection, wait, fire BeforeSpawn, play a warning, then
 * call SpawnSheep. The health setters report drops through OnChangeHp, and OnChangeHealth turns a
 * zero health into one OnEndGame call and freezes every sheep.
 */
using Photon;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Gameplay
{
    public class SceneControl : UnityEngine.MonoBehaviour
    {
        public static SceneView sceneView;
        public static SceneViewNetwork sceneViewNetwork;
        public static SceneControlNetwork sceneControlNetwork;
        public static MenuGameplayManager menuGameplayManager;
        public static SceneControl Instance
        {
            get;
            private set;
        }

        /// <summary>
        /// Index 0 belongs to player 1 (this device) and index 1 to player 2; each fires only when
        /// that side's health goes down.
        /// </summary>
        public Action[] OnChangeHp = new Action[2];
        public Action BeforeSpawn;    // calling when Spawning
        public Action BeforeStart;    // calling wen Gameplay started
        public Action<bool> OnEndGame;    // calling when some one lose

        public GameObject sheepPerfab;
        /// <summary>
        /// Upcoming local sheep, where index 0 spawns next; SpawnSheep removes one entry and draws
        /// one more, so after SetupStartGame it stays three long.
        /// </summary>
        public List<int> listRandomSheep1 = new List<int>();
        /// <summary>
        /// Opponent sheep: index 0 spawns next and index 1 is the choice received over the network;
        /// SetupStartGame seeds two placeholder zeros.
        /// </summary>
        public List<int> listRandomSheep2 = new List<int>();
        /// <summary>
        /// Lane picked by each side, index 0 local and index 1 opponent; both reset to lane 2 when
        /// the game starts.
        /// </summary>
        public int[] laneChoosing = new int[2];
        /// <summary>
        /// True only during the timeSpawn window at the start of each spawn cycle.
        /// </summary>
        public bool ableSelectLane;


        #region Setting

        [Header("Setting")]
        public int timeSpawn;
        /// <summary>
        /// The spawn cycle repeats every timeSpawn + timeAniSpawn + timeWarning, e.g. 3 + 1 + 0.5
        /// gives 4.5.
        /// </summary>
        public float timeAniSpawn;
        public GAMEMODE gameplayMode;
        [Tooltip("time wait send message RPC")]
        public float timeWarning;

        #endregion

        [SerializeField]
        private int currentHp1;
        [SerializeField]
        private int currentHp2;
        public int totalHp;

        [HideInInspector]
        public bool isCompetitorSendDone;

        /// <summary>
        /// Template bag of sheep types; InitializeGameplay leaves it holding four 0s, four 1s, two
        /// 2s and one 3 (11 entries).
        /// </summary>
        [HideInInspector]
        public List<int> listSheepInRound_1 = new List<int>();
        /// <summary>
        /// Entries of the current bag not yet drawn; RandomListSheep refills it from the template
        /// when it is empty.
        /// </summary>
        public List<int> listCurrentRandom_1 = new List<int>();
        [HideInInspector]
        public List<int> listSheepInRound_2 = new List<int>();
        public List<int> listCurrentRandom_2 = new List<int>();

        /// <summary>
        /// Cleared when a side reaches zero health or the opponent leaves, which makes SpawnSheep
        /// do nothing.
        /// </summary>
        public bool isPlay = true;

        Coroutine spawnCorou;   // coroutine spawn sheep
        /// <summary>
        /// ableDistance is the minimum vertical clearance from a spawn point for a lane to accept a
        /// new sheep; distanceMap is the vertical gap between the two sides' spawn rows.
        /// </summary>
        float ableDistance, distanceMap;    // able distance to spawn sheep
        /// <summary>
        /// Guards OnEndGame so it fires once even if OnChangeHealth is called again.
        /// </summary>
        bool isEndGame = false;

        public int CurrentHp1
        {
            get
            {
                return currentHp1;
            }

            set
            {
                if (value <= 0)
                    value = 0;
                // The event fires before the field is updated, so handlers that read CurrentHp1
                // still see the old value.
                if (value < currentHp1)
                    OnChangeHp[0]?.Invoke();
                currentHp1 = value;
            }
        }

        public int CurrentHp2
        {
            get
            {
                return currentHp2;
            }

            set
            {
                if (value <= 0)
                    value = 0;
                if (value < currentHp2)
                    OnChangeHp[1]?.Invoke();

                currentHp2 = value;
            }
        }

        // Use this for initialization
        void Awake()
        {
            // A duplicate destroys its object, but Unity defers Destroy, so the rest of Awake
            // still runs on it.
            if (Instance == null)
                Instance = this;
            else
                Destroy(gameObject);
            // Clears handlers already on the shared player network before this scene's Start
            // methods attach their own.
            Master.playerNetwork.onOtherLeft = null;
            Master.playerNetwork.gameIsReady = null;

            // random gamemode
            gameplayMode = (GAMEMODE)UnityEngine.Random.Range(0, 2);
        }

        void Start()
        {
            Master.general.isGameplay = true;
            Master.playerNetwork.onOtherLeft += OnOtherLeft;
            // The bags must exist before SetupStartGame draws from them; in AI play SetupStartGame
            // follows after a 0.2 delay, and in networked play it runs when gameIsReady fires.
            InitializeGameplay();
            if (Master.general.playMode == PLAYMODE.AI)
                StartCoroutine(Master.WaitAndDoIE(0.2f, SetupStartGame));

            // gameplayMode was picked in Awake with an integer Random.Range whose upper bound is
            // exclusive, so it is 0 or 1.
            switch (gameplayMode)
            {
                case GAMEMODE.NOEL:
                    Master.effectBgControl.PlayEffectBG(GAMEMODE.NOEL);
                    break;
                case GAMEMODE.NORMAL:
                    Master.effectBgControl.StopEffectBG();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Initialize the variable for gameplay
        /// </summary>
        void InitializeGameplay()
        {
            // Adds the values 0,1,2,3 four times over, giving 16 entries per side.
            for (int i = 0; i < 4; i++)
            {
                for (int j = 0; j < 4; j++)
                {
                    listSheepInRound_1.Add(j);
                    listSheepInRound_2.Add(j);
                }
            }
            // List.Remove takes out only the first match, so these lines drop three of the four 3s
            // and two of the four 2s.
            listSheepInRound_1.Remove(3);
            listSheepInRound_1.Remove(3);
            listSheepInRound_1.Remove(3);
            listSheepInRound_1.Remove(2);
            listSheepInRound_1.Remove(2);

            listSheepInRound_2.Remove(3);
            listSheepInRound_2.Remove(3);
            listSheepInRound_2.Remove(3);
            listSheepInRound_2.Remove(2);
            listSheepInRound_2.Remove(2);

            // Copies the template so that draws shrink only the working list.
            listCurrentRandom_1 = new List<int>(listSheepInRound_1);
            listCurrentRandom_2 = new List<int>(listSheepInRound_2);

            // 80% of the horizontal gap between lanes 0 and 1, used as a vertical clearance; lanes
            // at x -200 and 0 give 160.
            ableDistance = (sceneView.posSpawnPlayer1[1].GetComponent<RectTransform>().anchoredPosition.x - sceneView.posSpawnPlayer1[0].GetComponent<RectTransform>().anchoredPosition.x) * 0.8f;
            // Absolute vertical distance between the parents of the two sides' lane-0 spawn
            // points.
            distanceMap = Mathf.Abs(sceneView.posSpawnPlayer1[0].parent.GetComponent<RectTransform>().anchoredPosition.y - sceneView.posSpawnPlayer2[0].parent.GetComponent<RectTransform>().anchoredPosition.y);
        }

        // Setup first state for gameplay
        public void SetupStartGame()
        {
            isPlay = true;
            sceneView.InteractableChooseHeroBtn(false);

            // Goes through the setter, so OnChangeHp fires here only if the stored health was
            // above totalHp.
            CurrentHp1 = totalHp;
            CurrentHp2 = totalHp;
            sceneView.healthControl[0].EffectHeart(totalHp, 1);
            sceneView.healthControl[1].EffectHeart(totalHp, 1f);
            laneChoosing[0] = 2;
            laneChoosing[1] = 2;

            // display 3 first sheep on each lane
            for (int i = 0; i < 3; i++)
            {
                // Fills the local queue with three draws, which RPC_StartGame and
                // Display3FirstSheep later read.
                listRandomSheep1.Add(RandomListSheep(true));
            }

            listRandomSheep2.Add(0);
            listRandomSheep2.Add(0);
            // In networked play this sends listRandomSheep1[0], so it must run after the queue is
            // filled.
            BeforeStart?.Invoke();

            sceneView.ready.gameObject.SetActive(true);
            // The count callback plays "ready_go" when count is 3 and "ready_123" otherwise, and
            // scales the ready image in each time.
            Master.PlayAnimation(sceneView.ready,Master.gameAsset.readySprite, 4, false, () =>
            {
                sceneView.ready.gameObject.SetActive(false);
                // The handle is kept so StopSheepInMap can end the cycle. Each pass opens lane
                // selection for timeSpawn, then closes it, fires BeforeSpawn and lets the warning
                // effect call SpawnSheep after timeWarning.
                spawnCorou = StartCoroutine(Master.RepeatCall(timeSpawn + timeAniSpawn + timeWarning, () =>
                {
                    // running spawn sheep
                    ableSelectLane = true;
                    sceneView.coolDown.gameObject.SetActive(true);
                    sceneView.CoolDownLane(timeSpawn);

                    StartCoroutine(Master.WaitAndDoIE(timeSpawn, () =>
                    {
                        ableSelectLane = false;
                        BeforeSpawn?.Invoke();
                        sceneView.selectLane.PlayWarningEffect(timeWarning, SpawnSheep);
                    }));
                }));
                sceneView.InteractableChooseHeroBtn(true);
            },count =>
            {
                if (count == 3)
                {
                    Master.musicManager.PlaySound("ready_go");
                }
                else
                {
                    Master.musicManager.PlaySound("ready_123");
                }
                DOTweenManager.TweenScale(sceneView.ready.gameObject, Vector3.zero, Vector3.one, 0.2f);
            });

            // Shows the result panel and records the outcome through ChangeGameNumber with the win
            // flag.
            OnEndGame += isWin =>
            {
                menuGameplayManager.DisplayResultPanel(isWin);
                Master.databaseManager.ChangeGameNumber(false, isWin);
            };
        }

        // Spawn sheep in both side
        public void SpawnSheep()
        {
            if (!isPlay)
                return;

            // The lane is copied now because the spawn runs later in the effect callback, after
            // laneChoosing[0] may have changed.
            int laneChoosing1 = laneChoosing[0];

            if (CheckAbleInLane(true, laneChoosing1))
            {
                sceneView.spawnEffect[0].PlayEffect(() => {
                    sceneView.nextSheepPlayer[0].GetChild(0).GetChild(2).gameObject.SetActive(false);
                    GameObject newSheep = Instantiate(sheepPerfab, sceneView.posSpawnPlayer1[laneChoosing1]);
                    // Spawns the front of the queue, then shifts it and draws a replacement so the
                    // next sheep is always at index 0.
                    newSheep.GetComponent<SheepControl>().SetupSheep(listRandomSheep1[0], true, laneChoosing1);
                    listRandomSheep1.RemoveAt(0);
                    listRandomSheep1.Add(RandomListSheep(true));
                    sceneView.UpdateListSheep(true, listRandomSheep1);
                });
            }
            else
            {
                // A blocked lane spawns nothing and leaves the queue as it is, so the same sheep
                // waits for the next cycle.
                sceneView.DisplayLaneNoAbleSpawn(true, laneChoosing1);
            }
            // spawn sheep number of user on this device

            if (isCompetitorSendDone)
            {
                // spawn sheep number of other user

                if (CheckAbleInLane(false, laneChoosing[1]))
                {
                    sceneView.SetEffectInLane(1, laneChoosing[1], true);
                    sceneView.spawnEffect[1].PlayEffect(() => {
                        GameObject newSheep = Instantiate(sheepPerfab, sceneView.posSpawnPlayer2[laneChoosing[1]]);
                        newSheep.GetComponent<SheepControl>().SetupSheep(listRandomSheep2[0], false, laneChoosing[1]);
                        // Moves the received next choice to the front; index 1 keeps its old value
                        // until the next RPC overwrites it.
                        listRandomSheep2[0] = listRandomSheep2[1];
                        sceneView.UpdateListSheep(false, listRandomSheep2);
                    });
                }
                else
                {
                    sceneView.DisplayLaneNoAbleSpawn(false, laneChoosing[1]);
                }
                // Reset so the opponent spawns again only after a fresh choice arrives.
                isCompetitorSendDone = false;
            }
            else
            {
                // With no opponent choice this cycle, the opponent spawns nothing and the current
                // ping is shown in the debug text.
                GameObject obj = Master.GetChildByName(sceneView.gameObject, "debug text");
                obj.SetActive(true);
                obj.GetComponent<Text>().text = Master.playerNetwork.Ping.ToString();
            }
        }

        /// <summary>
        /// A lane is free only if every own sheep is more than ableDistance from this side's spawn
        /// point and every opposing sheep is too. Opposing distances are measured from their own
        /// spawn point, then converted by distanceMap - d. With distanceMap 1000 and ableDistance
        /// 160, an opposing sheep 900 from its start is 100 from ours, so the lane is blocked.
        /// </summary>
        public bool CheckAbleInLane(bool isPlayer1, int lane)
        {
            List<Transform> list1 = ListSheepOnLane(lane, isPlayer1);
            List<Transform> list2 = ListSheepOnLane(lane, !isPlayer1);

            for (int i = 0; i < list1.Count; i++)
            {
                float distance = 0;
                if (isPlayer1)
                {
                    distance = Mathf.Abs(list1[i].GetComponent<RectTransform>().anchoredPosition.y - sceneView.posSpawnPlayer1[lane].GetComponent<RectTransform>().anchoredPosition.y);
                }
                else
                {
                    distance = Mathf.Abs(list1[i].GetComponent<RectTransform>().anchoredPosition.y - sceneView.posSpawnPlayer2[lane].GetComponent<RectTransform>().anchoredPosition.y);
                }

                if (distance <= ableDistance)
                    return false;
            }

            for (int i = 0; i < list2.Count; i++)
            {
                float distance = 0;
                if (isPlayer1)
                {
                    distance = Mathf.Abs(list2[i].GetComponent<RectTransform>().anchoredPosition.y - sceneView.posSpawnPlayer2[lane].GetComponent<RectTransform>().anchoredPosition.y);
                }
                else
                {
                    distance = Mathf.Abs(list2[i].GetComponent<RectTransform>().anchoredPosition.y - sceneView.posSpawnPlayer1[lane].GetComponent<RectTransform>().anchoredPosition.y);
                }

                distance = distanceMap - distance;

                if (distance <= ableDistance)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Get list sheep of both player on a lane
        /// </summary>
        /// <param name="lane"></param>
        /// <returns></returns>
        public List<Transform> ListSheepOfBothOnLane(int lane)
        {
            List<Transform> list = new List<Transform>();

            list.AddRange(ListSheepOnLane(lane, true));
            list.AddRange(ListSheepOnLane(lane, false));

            return list;
        }

        /// <summary>
        /// Get list sheep on a lane in a player
        /// </summary>
        /// <param name="lane"></param>
        /// <returns></returns>
        public List<Transform> ListSheepOnLane(int lane, bool isPlayer1)
        {
            List<Transform> list = new List<Transform>();
            // Sheep are instantiated as children of their lane's spawn transform, so the children
            // are the sheep on that lane; lane must index both spawn arrays.
            Transform trans = isPlayer1 ? sceneView.posSpawnPlayer1[lane] : sceneView.posSpawnPlayer2[lane];

            for (int i = 0; i < trans.childCount; i++)
            {
                list.Add(trans.GetChild(i));
            }

            return list;
        }

        // Event when the player lose
        public void OnChangeHealth()
        {
            // Returns while both sides are alive; if both hit zero together, isWin is false
            // because the local health is not above zero.
            if (CurrentHp1 > 0 && CurrentHp2 > 0)
                return;

            isPlay = false;

            bool isWin = currentHp1 > 0;

            if (!isEndGame)
            {
                OnEndGame?.Invoke(isWin);
                isEndGame = true;
            }
            // Runs on every call, even after the end-game event has already fired.
            StopSheepInMap();
        }

        #region SPAWN LOGIC

        /// <summary>
        /// Draws uniformly from the undrawn entries and removes the pick, refilling from the
        /// template when empty. Every run of 11 draws from a fresh bag therefore gives four 0s,
        /// four 1s, two 2s and one 3.
        /// </summary>
        public int RandomListSheep(bool isPlayer1)
        {
            int rndNum;
            if (isPlayer1)
            {
                if (listCurrentRandom_1.Count == 0)
                {
                    listCurrentRandom_1 = new List<int>(listSheepInRound_1);
                }

                rndNum = UnityEngine.Random.Range(0, listCurrentRandom_1.Count);
                int result = listCurrentRandom_1[rndNum];
                listCurrentRandom_1.RemoveAt(rndNum);

                return result;
            }
            else
            {
                if (listCurrentRandom_2.Count == 0)
                {
                    listCurrentRandom_2 = new List<int>(listSheepInRound_2);
                }

                rndNum = UnityEngine.Random.Range(0, listCurrentRandom_2.Count);
                int result = listCurrentRandom_2[rndNum];
                listCurrentRandom_2.RemoveAt(rndNum);

                return result;
            }
        }

        #endregion

        /// <summary>
        /// Stops the spawn cycle, and in networked play also the network object's spawn routine,
        /// then sets every sheep's speed to zero.
        /// </summary>
        public void StopSheepInMap()
        {
            if (Master.general.playMode == PLAYMODE.AI)
            {
                if (spawnCorou != null)
                    StopCoroutine(spawnCorou);
            }
            else
            {
                // The spawn cycle runs on this object in networked play too.
                if (spawnCorou != null)
                    StopCoroutine(spawnCorou);
                sceneControlNetwork.StopSpawnSheep();
            }

            for (int i = 0; i < sceneView.posSpawnPlayer1.Length; i++)
            {
                // The lane count comes from the player-1 spawn array, and each lane's sheep list
                // is rebuilt for every access.
                for (int j = 0; j < ListSheepOfBothOnLane(i).Count; j++)
                {
                    ListSheepOfBothOnLane(i)[j].GetComponent<SheepControl>().speed = 0;
                }
            }
        }

        public void OnOtherLeft()
        {
            // An opponent leaving during play counts as a local win and freezes the map.
            if (isPlay)
            {
                menuGameplayManager.DisplayResultPanel(true);
                isPlay = false;
                StopSheepInMap();
            }

            // The play-again button is hidden whether or not the game was still running.
            menuGameplayManager.DisplayPlayAgainBtn(false);
            if (menuGameplayManager.requestPanel.activeSelf)
            {
                menuGameplayManager.DisplayRequestPlayAgainPanel(true, false);
            }
        }
    }
}
