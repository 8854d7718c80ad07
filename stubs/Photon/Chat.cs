// Stand-in for the game server's chat client (Photon Chat): an in-process server for every ChatClient
// of this process. Subscribe, publish to a channel (echoed to its subscribers, the sender included) and
// private messages, all delivered through Service(); nothing reaches a client that has not connected.
using System;
using System.Collections.Generic;
using System.Linq;

namespace ExitGames.Client.Photon
{
    /// <summary>
    /// Each client queues its callbacks in its own inbox and runs them only when its owner calls
    /// Service. A client joins the shared server list only once its connect callback has run, so
    /// nothing published before that reaches it.
    /// </summary>
    public enum DebugLevel { OFF, ERROR, WARNING, INFO, ALL }
}

namespace ExitGames.Client.Photon.Chat
{
    public enum ChatState { Uninitialized, ConnectingToFrontEnd, ConnectedToFrontEnd, Disconnected }

    public class AuthenticationValues
    {
        public AuthenticationValues(string userId) { UserId = userId; }
        public string UserId { get; set; }
    }

    public interface IChatClientListener
    {
        void DebugReturn(DebugLevel level, string message);
        void OnDisconnected();
        void OnConnected();
        void OnChatStateChange(ChatState state);
        void OnGetMessages(string channelName, string[] senders, object[] messages);
        void OnPrivateMessage(string sender, object message, string channelName);
        void OnSubscribed(string[] channels, bool[] results);
        void OnUnsubscribed(string[] channels);
        void OnStatusUpdate(string user, int status, bool gotMessage, object message);
    }

    public class ChatClient
    {
        static readonly List<ChatClient> server = new List<ChatClient>();
        readonly IChatClientListener listener;
        readonly Queue<Action> inbox = new Queue<Action>();
        readonly HashSet<string> channels = new HashSet<string>();

        public ChatClient(IChatClientListener listener) { this.listener = listener; }

        public string ChatRegion { get; set; } = "EU";
        public string UserId { get; private set; }
        public ChatState State { get; private set; }
        public bool CanChat { get { return State == ChatState.ConnectedToFrontEnd; } }

        /// <summary>
        /// The app id and version are ignored, and connecting always succeeds here, whereas Photon
        /// Chat checks the app id with its name server and can fail to connect.
        /// </summary>
        public bool Connect(string appId, string appVersion, AuthenticationValues authValues)
        {
            UserId = string.IsNullOrEmpty(authValues?.UserId) ? Guid.NewGuid().ToString() : authValues.UserId;
            State = ChatState.ConnectingToFrontEnd;
            Deliver(() =>
            {
                State = ChatState.ConnectedToFrontEnd;
                lock (server) server.Add(this);
                listener.OnChatStateChange(State);
                listener.OnConnected();
            });
            return true;
        }

        public void Disconnect()
        {
            lock (server) server.Remove(this);
            channels.Clear();
            State = ChatState.Disconnected;
            Deliver(listener.OnDisconnected);
        }

        /// <summary>Hands what arrived for this client to its listener.</summary>
        public void Service()
        {
            while (true)
            {
                Action next;
                lock (inbox) { if (inbox.Count == 0) return; next = inbox.Dequeue(); }
                next();
            }
        }

        void Deliver(Action action) { lock (inbox) inbox.Enqueue(action); }

        public bool Subscribe(string[] channelNames)
        {
            if (!CanChat) return false;
            channels.UnionWith(channelNames);
            Deliver(() => listener.OnSubscribed(channelNames, channelNames.Select(_ => true).ToArray()));
            return true;
        }

        public bool Unsubscribe(string[] channelNames)
        {
            if (!CanChat) return false;
            channels.ExceptWith(channelNames);
            Deliver(() => listener.OnUnsubscribed(channelNames));
            return true;
        }

        public bool PublishMessage(string channelName, object message, bool forwardAsWebhook = false)
        {
            if (!CanChat || !channels.Contains(channelName)) return false;
            foreach (var client in Clients().Where(c => c.channels.Contains(channelName)))
                client.Deliver(() => client.listener.OnGetMessages(channelName, new[] { UserId }, new[] { message }));
            return true;
        }

        public bool SendPrivateMessage(string target, object message, bool encrypt = false)
        {
            if (!CanChat) return false;
            var channelName = UserId + ":" + target;
            foreach (var client in Clients().Where(c => c == this || c.UserId == target))
                client.Deliver(() => client.listener.OnPrivateMessage(UserId, message, channelName));
            return true;
        }

        static List<ChatClient> Clients() { lock (server) return server.ToList(); }
    }
}
