namespace PUNPackage
{
    using UnityEngine;
    using UnityEngine.SceneManagement;
    using System.Collections;
    using System.Collections.Generic;
    using System;

    /// <summary>
    /// Starts the match in step: the host counts players that finished loading, waits for a low
    /// round trip, then tells everyone the game is ready.
    /// </summary>
    public class PlayerNetwork : Photon.PunBehaviour
    {
        [HideInInspector]
        public PhotonView _photonView;
        [Tooltip("use when the user is host the room, game is start")]
        [SerializeField]
        private int playersInGame = 0;
        public Action gameIsReady, onOtherLeft;
        public string nameSceneGameplay;
        public int Ping
        {
            get
            {
                return PhotonNetwork.networkingPeer.RoundTripTime;
            }
        }

        /// <summary>
        /// A duplicate still fetches its PhotonView here, because Destroy takes effect only at the
        /// end of the frame.
        /// </summary>
        void Awake ()
        {
            if(Master.playerNetwork == null)
            {
                Master.playerNetwork = this;
            }
            else
            {
                Destroy(gameObject);
            }
            _photonView = GetComponent<PhotonView>();
        }

        void Start()
        {
            //Action load scene:
            SceneManager.sceneLoaded += OnSceneFinishedLoading;
        }

        public void Update()
        {
            //debug ping:
            if(Input.GetKeyDown(KeyCode.P))
            {
                print(Ping);
            }
        }

        void OnSceneFinishedLoading (Scene scene, LoadSceneMode mode)
        {
            // AI play skips the load handshake entirely.
            if(Master.general.playMode == PLAYMODE.AI)
            {
                return;
            }


            if (scene.name == nameSceneGameplay)
            {
                if (PhotonNetwork.isMasterClient)
                {
                    MasterLoadedGame();
                }
                else
                {
                    NonMasterLoadedGame();
                }
            }
        }

        /// <summary>
        /// Admin player load done
        /// </summary>
        void MasterLoadedGame()
        {
            // The count is reset before the host reports itself, so the host's own RPC is the
            // first one counted.
            playersInGame = 0;
            _photonView.RPC("RPC_LoadGameScene", PhotonTargets.MasterClient);
            // Other players are told to load only after the host has finished loading.
            _photonView.RPC("RPC_LoadGameOthers", PhotonTargets.Others);
        }
        /// <summary>
        /// Client player load done
        /// </summary>
        void NonMasterLoadedGame()
        {
            _photonView.RPC("RPC_LoadGameScene", PhotonTargets.MasterClient);
        }

        /// <summary>
        /// / for room user
        /// </summary>
        [PunRPC]
        void RPC_LoadGameOthers()
        {
            Master.loadSceneManager.LoadScene(nameSceneGameplay, true, General.timeLoadBG,null);
        }

        /// <summary>
        /// / count user is ready for play
        /// </summary>
        [PunRPC]
        void RPC_LoadGameScene()
        {
            // The check uses ==, so reports past the player count never start the wait again.
            // Example: host plus two others gives 3 of 3.
            playersInGame++;
            if (playersInGame == PhotonNetwork.playerList.Length)
            {

                Action waitDone = delegate() {
                    _photonView.RPC("RPC_AllPlayerLoadDone", PhotonTargets.All);
                };
                // Waits until the round trip is at most 120 ms before releasing everyone.
                StartCoroutine(WaitPing(120, waitDone));
            }
        }

        /// <summary>
        /// condition to play
        /// </summary>
        [PunRPC]
        void RPC_AllPlayerLoadDone()
        {
            //wait all ok to play
            if(PhotonNetwork.isMasterClient)
            {
                // The host delays by its own ping in seconds, e.g. 80 ms gives 0.08 s, to roughly
                // match when the RPC reaches the others.
                StartCoroutine(Master.WaitAndDoIE(Ping / 1000f, gameIsReady, false));
            }
            else
            {
                gameIsReady?.Invoke();
            }
        }


        //<Normal callback:

        /// <summary>
        /// Host closes the room and starts the game once two players are in it
        /// </summary>
        /// <param name="newPlayer">New player.</param>
        public override void OnPhotonPlayerConnected (PhotonPlayer newPlayer)
        {
            if (PhotonNetwork.isMasterClient)
            {
                // Fires when the second player arrives; the host then loads the gameplay scene and
                // the others follow through the load RPCs.
                if(PhotonNetwork.room.PlayerCount == 2)
                {
                    PhotonNetwork.room.IsOpen = false;
                    PhotonNetwork.room.IsVisible = false;
                    Master.loadSceneManager.LoadScene( nameSceneGameplay, true, General.timeLoadBG, null);
                }

            }
        }

        /// <summary>
        /// Use when other player left the match or room --> game like : other player has return --> update uim
        /// </summary>
        /// <param name="otherPlayer">Other player.</param>
        public override void OnPhotonPlayerDisconnected (PhotonPlayer otherPlayer)
        {
            onOtherLeft?.Invoke();
        }

        //</Normal callback


        //Extend:
        /// <summary>
        /// help ping not to false in time complete request : but us for work with action
        /// </summary>
        public IEnumerator WaitPing( int ping, Action waitDone)
        {
            // Checked once per frame with no time limit.
            while (Ping > ping)
            {
                yield return null;
            }
            if (waitDone != null)
            {
                waitDone();
            }
        }

    }
}
