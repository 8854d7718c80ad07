/*
 * Keeps the Photon connection going for the lobby. On reaching the master server it sets the
 * connected flag, records the current cloud region, plays the menu load effect when on the Menu
 * scene and joins the default lobby. On a disconnect it clears the flag and reconnects with the
 * stored region and version. RegionServer entries map each CloudRegionCode to an integer, and the
 * two converters look up one side from the other.
 */
namespace PUNPackage
{
    using UnityEngine;
    using System.Collections.Generic;

    /// <summary>
    /// Serializable so regionServer can be filled in the Inspector; each entry pairs a name, a
    /// cloud region and its integer code.
    /// </summary>
    [System.Serializable]
    public class RegionServer
    {
        public string name;
        public CloudRegionCode cloudRegion;
        public int numb;
    }

    public class LobbyNetwork : Photon.PunBehaviour
    {
        public bool isConnectedToMaster;


        public int NumbRegion
        {
            get{
                return NumbRegionConvert(EnumRegion);
            }
        }

        public CloudRegionCode EnumRegion{
            get{
                return enumRegion;
            }
            set{
                enumRegion = value;
                // Runs on every assignment, even of the same value, so each region set is pushed
                // through Master.databaseManager.
                Master.databaseManager.SynceRegion(false, "");
            }
        }

        private CloudRegionCode enumRegion; // server enum
        public List<RegionServer> regionServer = new List<RegionServer>();
        public string version; //only user with same game version can play each other

        void Awake()
        {
            if(Master.lobbyNetwork == null)
            {
                Master.lobbyNetwork = this;
                return;
            }
            Destroy(gameObject);
        }

        #region Photon

        public override void OnConnectedToMaster()
        {
            isConnectedToMaster = true;//set connect master server

            EnumRegion = PhotonNetwork.CloudRegion;//sync enum photon server, mustnt sync in OnFailConnect

            print("connected to master");
            if(Master.loadSceneManager.nameCurrentScene == "Menu")
            {
                Master.loadSceneManager.EffectLoadScene(false, General.timeLoadBG, null);
            }

            //photon join default lobby ( all room run in lobby)
            PhotonNetwork.automaticallySyncScene = false;
            PhotonNetwork.JoinLobby(TypedLobby.Default);
        }

        public override void OnDisconnectedFromPhoton() //when connect to master server fail
        {
            isConnectedToMaster = false;//set connect master server
            print("disconnected to photon");
            
            // Reconnects straight away to the region last set by OnConnectedToMaster, so a dropped
            // connection retries the same region.
            PhotonNetwork.ConnectToRegion(Master.lobbyNetwork.EnumRegion, Master.lobbyNetwork.version);

            if(Master.general.loginMode == LOGINMODE.FACEBOOK)
            {
                PhotonNetwork.playerName = Master.fbManager.idUser;
            }
        }

        public override void OnFailedToConnectToPhoton(DisconnectCause cause) //when connect to game server fail
        {

        }

        public override void OnLeftLobby()
        {
            print("left lobby");
        }

        public override void OnJoinedLobby()
        {
            print("join lobby");
        }
        #endregion

        #region
        public  int NumbRegionConvert(CloudRegionCode region)
        {
            // Needs an entry with a matching region; without one, FindIndex gives -1 and the list
            // indexer throws.
            int index = regionServer.FindIndex(x => x.cloudRegion == region);
            return regionServer[index].numb;
        }

        public  CloudRegionCode EnumRegionConvert(int numbRegion)
        {
            int index = regionServer.FindIndex(x => x.numb == numbRegion);
            return regionServer[index].cloudRegion;
        }
        #endregion
    }
}
