namespace PUNPackage
{
    using System.Collections.Generic;
    using UnityEngine;
    using UnityEngine.UI;

    /// <summary>
    /// Lobby screen: mirrors PhotonNetwork.GetRoomList() as one row per room and creates rooms from
    /// the typed name.
    /// </summary>
    public class LobbyCanvas : Photon.PunBehaviour
    {
        [SerializeField]
        private Button _createRoom;
        [SerializeField]
        private InputField _inputField;
        [SerializeField]
        private Transform _roomLayoutGroup;
        [SerializeField]
        private GameObject _roomListing;

        [Header("Setting room")]
        [SerializeField]
        private int maxPlayersInRoom;
        [SerializeField]
        private bool isRoomPrivate;

        private List<RoomListing> _listRoomCurrent = new List<RoomListing>(); // list all room currently in lobby

        static public LobbyCanvas Instance {get; private set;}

        void Awake()
        {
            if(Instance == null)
            {
                Instance = this;
                return;
            }
            Destroy(gameObject);
        }

        void Start()
        {
            _createRoom.onClick.AddListener(OnClickCreateRoom);

            UpdateRoom();
        }

        public override void OnReceivedRoomListUpdate()
        {
            UpdateRoom();
        }

        /// <summary>
        /// Rows are matched by room name. An unseen name gets a row only if the room is visible,
        /// while an existing row is refreshed even after its room turns hidden.
        /// </summary>
        void RoomReceived(RoomInfo room) //add new room to lobby or update room infomation
        {
            //find index room current
            int index = _listRoomCurrent.FindIndex(x => x.nameRoom == room.Name);

            if(index == -1 && room.IsVisible == true) //new room and this is the room nomal
            {
                //create room
                GameObject temp = Instantiate(_roomListing, _roomLayoutGroup);

                _listRoomCurrent.Add( temp.GetComponent<RoomListing>() );
                // The new row is the last one added.
                index = _listRoomCurrent.Count - 1;
            }

            if(index != -1)
            {
                _listRoomCurrent[index].UpdateRoomListing(room);
            }


        }

        /// <summary>
        /// Mark and sweep: rows not refreshed since the last pass are removed, and refreshed rows
        /// have their flag reset so they go next time unless refreshed again. Removal waits until
        /// after the loop so the index walk skips nothing.
        /// </summary>
        void RemoveOldRooms() //delete old room
        {
            List<RoomListing> listTemp = new List<RoomListing>();
            for(int i = 0, c = _listRoomCurrent.Count ; i < c; i++)
            {
                if(_listRoomCurrent[i].isUpdate==false) //room isnt being updated --> is old room which is not using --> delete
                {
                    listTemp.Add(_listRoomCurrent[i]);
                }
                else
                {
                    _listRoomCurrent[i].isUpdate=false; //not use this room --> prepare delete
                }
            }

            foreach (var room in listTemp)
            {
                Destroy(room.gameObject);
                _listRoomCurrent.Remove(room);
            }
        }



        void OnClickCreateRoom()
        {
            // Convert.ToByte throws OverflowException if maxPlayersInRoom is outside 0 to 255.
            RoomOptions options = new RoomOptions{ MaxPlayers = System.Convert.ToByte(maxPlayersInRoom),IsVisible = !isRoomPrivate};
            // True only means the request was sent; a server refusal arrives in
            // OnPhotonCreateRoomFailed.
            if(PhotonNetwork.CreateRoom(_inputField.text, options, TypedLobby.Default))
            {
                print("room can be created");
            }
            else
            {
                print("room cannot be created");
            }
        }


        /// <summary>
        /// Every room must be refreshed before RemoveOldRooms, or the rows just updated would be
        /// swept.
        /// </summary>
        void UpdateRoom() //first called by Start() --> next called when lobbycanvas notify PhotonNetWork update room
        {
            //Update list room currently
            RoomInfo[] list = PhotonNetwork.GetRoomList();
            for(int i = 0, c = list.Length; i < c ; i++)
            {
                RoomReceived(list[i]);
            }

            RemoveOldRooms();
        }

        public override void OnCreatedRoom()
        {
            _inputField.text = null ; //reset text input room
        }

        public override void OnPhotonCreateRoomFailed (object[] codeAndMsg)
        {
            // codeAndMsg holds the error code at 0 and the message at 1.
            print(codeAndMsg[1]);
        }
    }
}
