namespace PUNPackage
{
    using UnityEngine;
    using UnityEngine.UI;

    public class RoomListing : Photon.PunBehaviour
    {
        [SerializeField]
        private Button _joinRoomBtn;
        [SerializeField]
        private Text _textRoom;
        public string nameRoom;
        /// <summary>
        /// Set by each refresh and cleared by each sweep in LobbyCanvas; a row left false is
        /// removed.
        /// </summary>
        public bool isUpdate; //problem : can type in textbox 2 same names room --> check which room was updating

        void Start()
        {
            _joinRoomBtn.onClick.AddListener(OnClickJoinRoomBtn); // add lisenter to join room btn
        }

        /// <summary>
        /// Example text: room "Arena" with 2 of 4 players shows "Arena 2/4".
        /// </summary>
        public void UpdateRoomListing(RoomInfo room)
        {
            nameRoom = room.Name;
            _textRoom.text = nameRoom + " " + room.PlayerCount + "/" + room.MaxPlayers;
            isUpdate = true;//this room is using
        }

        void OnClickJoinRoomBtn()
        {
            // False means the request was not sent; a server refusal arrives in
            // OnPhotonJoinRoomFailed.
            if(!PhotonNetwork.JoinRoom(nameRoom))
            {
                print("joined room fail");
            }
        }

        public override void OnPhotonJoinRoomFailed (object[] codeAndMsg)
        {
            print(codeAndMsg[1]);
        }
    }
}
