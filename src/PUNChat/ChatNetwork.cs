/*
 * Keeps one Photon Chat client for the app and relays its messages. The first instance registers
 * as Master.chatNetwork. In Start it connects with the PUN chat app id, the lobby version and the
 * player name as user id. The client only processes traffic when Update calls Service, so every
 * listener callback below runs from there. Channel messages become Text entries in the room
 * canvas, and private messages are forwarded to OnReceiveMessage subscribers.
 */
using System;
using ExitGames.Client.Photon.Chat;
using PUNPackage;
using UnityEngine;
using UnityEngine.UI;

namespace PUNChat
{
    public class ChatNetwork : MonoBehaviour, IChatClientListener
    {
        public Action<string, object, string> OnReceiveMessage;
        public bool isChatReady;
        public ChatClient chatClient;

        void Awake()
        {
            if(Master.chatNetwork == null)
            {
                Master.chatNetwork = this;
            }
            else
            {
                Destroy(gameObject);
            }
        }
        // Start is called before the first frame update
        void Start()
        {
            Initialize();
        }

        void Initialize()
        {
            // Keeps Update, and so Service, running while the app is not in focus.
            Application.runInBackground = true;

            //Initialize Chatclient
            chatClient = new ChatClient(this)
            {
                ChatRegion = "ASIA"
            };
            chatClient.Connect(PhotonNetwork.PhotonServerSettings.ChatAppID, Master.lobbyNetwork.version, new AuthenticationValues(PhotonNetwork.playerName));
        }

        // Update is called once per frame
        void Update()
        {
            chatClient.Service();
        }

        #region MyAPI

        public void SendMessageToOther(string id, string message)
        {
            chatClient.SendPrivateMessage(id, message, false);
        }

        #endregion

        #region IChatClientListener implementations

        public void DebugReturn(ExitGames.Client.Photon.DebugLevel level, string message)
        {
        }

        public void OnChatStateChange(ChatState state)
        {
        }

        public void OnConnected()
        {
            // Set true on connect and false on disconnect, so callers can check it before sending.
            isChatReady = true;
            print("connected chat");
        }

        public void OnDisconnected()
        {
            isChatReady = false;
            print("disconnected");
        }

        /// <summary>
        /// senders and messages are parallel arrays, and each pair becomes one Text line in the
        /// form "sender: message".
        /// </summary>
        public void OnGetMessages(string channelName, string[] senders, object[] messages)
        {
            for (int i = 0; i < senders.Length; i++)
            {
                GameObject chatGen = Instantiate(InRoomCanvas.Instance.Message, InRoomCanvas.Instance.contentChat);
                Text chatText = chatGen.GetComponent<Text>();
                chatText.text = senders[i] + ": " + messages[i];
            }
        }

        //This is for private messages
        public void OnPrivateMessage(string sender, object message, string channelName)
        {
            OnReceiveMessage?.Invoke(sender, message, channelName);
        }

        public void OnStatusUpdate(string user, int status, bool gotMessage, object message)
        {
            print("udpate");
        }

        public void OnSubscribed(string[] channels, bool[] results)
        {
        }

        public void OnUnsubscribed(string[] channels)
        {
        }
        #endregion
    }
}
