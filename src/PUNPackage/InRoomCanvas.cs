/*
 * Drives the in-room screen. On joining a room it shows itself, hides the lobby canvas, builds one
 * PlayerListing per player, highlights the master client and subscribes to a chat channel named
 * after the room. Player connect and disconnect callbacks add or remove listings and then recolour
 * them, which keeps _listPlayerInRoom in step with the children of playerLayoutGroup. Buttons
 * start the game, leave the room, or publish the input text to the room's channel.
 */
namespace PUNPackage
{
    using System.Collections.Generic;
    using UnityEngine;
    using UnityEngine.UI;

    public class InRoomCanvas : Photon.PunBehaviour
    {
        [Header("List Player")]
        public Transform playerLayoutGroup;
        public GameObject playerListing;
        public Text nameRoom;
        public Button startBtn;
        public Button leaveRoomBtn;
        public Color hostColor;
        public Color norColor;

        [Header("Message")]
        public Button sendMessageBtn;
        public InputField inputTextChat;
        public Transform contentChat;
        public GameObject Message;

        /// <summary>
        /// Set by the first instance's Awake; any later copy destroys its own GameObject.
        /// </summary>
        static public InRoomCanvas Instance { get; private set;}

        /// <summary>
        /// Each entry is the PlayerListing component of a child spawned under playerLayoutGroup,
        /// kept in join order.
        /// </summary>
        private List<PlayerListing> _listPlayerInRoom = new List<PlayerListing>(); //list all player id ( used to delete id player )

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
            startBtn.onClick.AddListener(OnClickStartGameBtn);

            leaveRoomBtn.onClick.AddListener(OnClickLeaveRoomBtn);

            sendMessageBtn.onClick.AddListener(OnClickSendMessageBtn);
        }

        public override void OnJoinedRoom()
        {
            // Clears listings left from an earlier room before the list is rebuilt from
            // PhotonNetwork.playerList.
            foreach (Transform child in playerLayoutGroup)
            {
                Destroy(child.gameObject); //destroy all player aldready in room
            }
            _listPlayerInRoom.Clear();

            // Visibility is switched through scale rather than activation, so this object stays
            // active either way.
            transform.localScale = Vector3.one; //show room canvas
            LobbyCanvas.Instance.transform.localScale = Vector3.zero; //hide lobby canvas
            nameRoom.text = PhotonNetwork.room.Name;

            PhotonPlayer[] players = PhotonNetwork.playerList;
            for (int i = 0, length = players.Length; i < length; i++)
            {
                AddPlayerInRoom(players[i]);
            }
            UpdateHostPlayer();

            //connect chat
            Master.chatNetwork.chatClient.Subscribe( new string[] {PhotonNetwork.room.Name} );
            // The channel name is the room name, which is the same channel OnClickSendMessageBtn
            // publishes to.
            Master.chatNetwork.chatClient.PublishMessage(PhotonNetwork.room.Name, " joined",false);
        }

        public override void OnLeftRoom()
        {
            transform.localScale = Vector3.zero; //hide room canvas
            LobbyCanvas.Instance.transform.localScale = Vector3.one; //show lobby canvas
        }

        public override void OnPhotonPlayerConnected (PhotonPlayer newPlayer)
        {
            AddPlayerInRoom(newPlayer);
            UpdateHostPlayer();
        }

        public override void OnPhotonPlayerDisconnected (PhotonPlayer otherPlayer)
        {
            print("other dis");
            RemovePlayer(otherPlayer);
            UpdateHostPlayer();
        }

        public override void OnMasterClientSwitched (PhotonPlayer newMasterClient)
        {
            print("switch master client");
        }

        /// <summary>
        /// The player stored on each listing is what RemovePlayer and UpdateHostPlayer match
        /// against later.
        /// </summary>
        void AddPlayerInRoom(PhotonPlayer photonPlayer)
        {
            GameObject temp = Instantiate(playerListing, playerLayoutGroup);
            temp.GetComponent<PlayerListing>().UpdatePlayerListing(photonPlayer);
            _listPlayerInRoom.Add( temp.GetComponent<PlayerListing>() );
        }

        void RemovePlayer(PhotonPlayer photonPlayer)
        {
            // Matches by reference to the PhotonPlayer; a player with no listing leaves the list
            // unchanged.
            int index = _listPlayerInRoom.FindIndex(x => x.photonPlayer == photonPlayer);
            if (index != -1)
            {
                Destroy(_listPlayerInRoom[index].gameObject);
                _listPlayerInRoom.Remove( _listPlayerInRoom[index] );
            }
        }

        void OnClickStartGameBtn() //only host can press this btn
        {
            // Marks the room closed to further joins, then loads the gameplay scene named on
            // Master.playerNetwork.
            PhotonNetwork.room.IsOpen = false; //close new player connect
            PhotonNetwork.room.IsVisible = true;

            PhotonNetwork.LoadLevel(Master.playerNetwork.nameSceneGameplay);
        }

        void OnClickLeaveRoomBtn()
        {
            PhotonNetwork.LeaveRoom(true);

            //disconnect chat
            Master.chatNetwork.chatClient.Unsubscribe(new string[] { PhotonNetwork.room.Name });
        }

        void UpdateHostPlayer() //which player is host this room
        {
            //find index host player
            int c = _listPlayerInRoom.Count;
            // index stays 0 if no listing belongs to the master client, so the first listing is
            // then treated as host in the button step. Example: with three listings and the master
            // at position 1, listing 1 gets hostColor and listings 0 and 2 get norColor. On the
            // master's own client the Buttons on 0 and 2 become interactable and 1 does not, while
            // every other client sees all three disabled.
            int index = 0;
            for (int i = 0; i < c; i++)
            {
                if (_listPlayerInRoom[i].photonPlayer.IsMasterClient == true)
                {
                    index = i;
                    _listPlayerInRoom[i].GetComponent<Image>().color = hostColor;
                }
                else
                {
                    _listPlayerInRoom[i].GetComponent<Image>().color = norColor;
                }
            }

            //base on index find player who is host so can modify btn kick of player host
            if(PhotonNetwork.player.IsMasterClient)
            {
                for (int i = 0; i < c; i++)
                {
                    //modify btn kick of player host
                    if (i == index)
                    {
                        _listPlayerInRoom[i].GetComponent<Button>().interactable = false;
                    }
                    else
                    {
                        _listPlayerInRoom[i].GetComponent<Button>().interactable = true;
                    }
                }
            }
            else
            {
                for (int i = 0; i < c; i++)
                {
                    _listPlayerInRoom[i].GetComponent<Button>().interactable = false;
                }
            }
        }

        void OnClickSendMessageBtn()
        {
            // Whatever has been typed, even empty text, is published to the room's channel before
            // the field is cleared.
            Master.chatNetwork.chatClient.PublishMessage(PhotonNetwork.room.Name, inputTextChat.text, false);
            inputTextChat.text = "";
        }
    }
}
