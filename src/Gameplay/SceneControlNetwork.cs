/*
 * Carries the match state between the two players over Photon. In AI play it disables its own
 * object. In Start it fills SceneControl's BeforeStart and BeforeSpawn hooks with RPCs that send
 * the local first sheep and each cycle's lane and next sheep, and attaches SetupStartGame to the
 * game-ready event. Incoming RPCs check values against the opponent bag and lane range, then write
 * listRandomSheep2 and laneChoosing[1] and set isCompetitorSendDone for SpawnSheep to use.
 */
using Photon;
using UnityEngine;

namespace Gameplay
{
    public class SceneControlNetwork : PunBehaviour
    {
        SceneControl _sceneControl;
        SceneView _sceneView;

        [SerializeField]
        private PhotonView _photonView;

        Coroutine spawnCorou;

        // Use this for initialization
        void Awake()
        {
            if (SceneControl.sceneControlNetwork == null)
                SceneControl.sceneControlNetwork = this;
            else
                Destroy(gameObject);
            // AI play disables this object, so no RPCs or network hooks are set up.
            if (Master.general.playMode == PLAYMODE.AI)
                gameObject.SetActive(false);
        }

        void Start()
        {
            Initialize();

            // Plain assignment replaces any handler already on these hooks.
            _sceneControl.BeforeStart = () =>
            {
                // The receiver stores this as its listRandomSheep2[0], the opponent's first sheep.
                _photonView.RPC("RPC_StartGame", PhotonTargets.Others, _sceneControl.listRandomSheep1[0]);
            };

            _sceneControl.BeforeSpawn = () =>
            {
                // Sends index 1 because after this spawn the local queue shifts and it becomes
                // next. The receiver puts it in listRandomSheep2[1], which its SpawnSheep shifts
                // to index 0.
                _photonView.RPC("RPC_SendNextSheepChoice", PhotonTargets.Others, _sceneControl.laneChoosing[0], _sceneControl.listRandomSheep1[1]);
            };

            Master.playerNetwork.gameIsReady += _sceneControl.SetupStartGame;
        }

        void Initialize()
        {
            _sceneControl = SceneControl.Instance;
            _sceneView = SceneControl.sceneView;
            // An opponent leaving while both sides still have health is recorded as a win.
            Master.playerNetwork.onOtherLeft += () =>
            {
                if (_sceneControl.CurrentHp1 > 0 && _sceneControl.CurrentHp2 > 0)
                    Master.databaseManager.ChangeGameNumber(false, true);
            };
        }

        #region RPC

        // RPC for receive the first state game (3 sheep on each player) from another user
        [PunRPC]
        private void RPC_StartGame(int sheepSpawnOther)
        {
            // Ignores sheep values that are not in the template bag.
            if (!_sceneControl.listSheepInRound_2.Contains(sheepSpawnOther))
                return;
            _sceneControl.listRandomSheep2[0] = sheepSpawnOther;
            _sceneView.Display3FirstSheep(_sceneControl.listRandomSheep1, sheepSpawnOther);
        }

        // RPC for receive the result that selected from another user
        [PunRPC]
        private void RPC_SendNextSheepChoice(int lane,int sheep)
        {
            // A ping above 200 drops the player back to the menu with a notice instead of applying
            // the choice.
            if (Master.playerNetwork.Ping > 200)
            {
                Master.loadSceneManager.LoadGameplayToMenu();
                Master.notiGlobalManager.DisplayNotiGlobalPanel("Your network had some problems :(");
                return;
            }
            // The lane indexes posSpawnPlayer2, so out-of-range values are ignored.
            if (lane < 0 || lane >= _sceneView.posSpawnPlayer2.Length)
                return;
            if (!_sceneControl.listSheepInRound_2.Contains(sheep))
                return;
            _sceneControl.isCompetitorSendDone = true;
            _sceneControl.laneChoosing[1] = lane;
            _sceneControl.listRandomSheep2[1] = sheep;
        }
        #endregion

        public void StopSpawnSheep()
        {
            if (spawnCorou != null)
                StopCoroutine(spawnCorou);
        }

        public override void OnLeftRoom()
        {
            Master.loadSceneManager.LoadScene("Menu");
        }
    }
}
