// Stand-in for the game server client (PUN): this process is the server's only client. Requests are
// answered on the next frame through a hidden kept MonoBehaviour; callbacks go by name to every active
// MonoBehaviour. Members marked "stand-in's own" play the server's other side for the start and tests.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

public enum PhotonTargets { All, Others, MasterClient }

public enum CloudRegionCode { eu = 0, us = 1, asia = 2, jp = 3, none = 4, au = 5, usw = 6, sa = 7, cae = 8, kr = 9 }

public enum DisconnectCause { DisconnectByServerTimeout, ExceptionOnConnect }

[AttributeUsage(AttributeTargets.Method)]
public class PunRPC : Attribute { }

public class TypedLobby
{
    public static readonly TypedLobby Default = new TypedLobby();
}

public class RoomOptions
{
    public byte MaxPlayers;
    public bool IsVisible = true;
    public bool IsOpen = true;
}

public class RoomInfo
{
    public string Name { get; protected set; }
    public bool IsVisible { get; set; } = true;
    public bool IsOpen { get; set; } = true;
    public byte MaxPlayers { get; protected set; }
    public virtual int PlayerCount { get; protected set; }

    /// <summary>Stand-in's own: a room that another client made, as the lobby lists it.</summary>
    public RoomInfo(string name, int playerCount, byte maxPlayers)
    {
        Name = name;
        PlayerCount = playerCount;
        MaxPlayers = maxPlayers;
    }
}

public class Room : RoomInfo
{
    internal readonly List<PhotonPlayer> players = new List<PhotonPlayer>();
    internal Room(string name, byte maxPlayers) : base(name, 0, maxPlayers) { }
    public override int PlayerCount { get { return players.Count; } }
}

public class PhotonPlayer
{
    internal PhotonPlayer(int id, string nickName, bool isLocal) { ID = id; NickName = nickName; IsLocal = isLocal; }
    public int ID { get; }
    public string NickName { get; set; }
    public bool IsLocal { get; }
    public bool IsMasterClient { get { return PhotonNetwork.room != null && PhotonNetwork.room.players.FirstOrDefault() == this; } }
    public override string ToString() { return "#" + ID + " '" + NickName + "'"; }
}

public class ServerSettings
{
    public string ChatAppID = "";
}

public class NetworkingPeer
{
    /// <summary>The setter is the stand-in's own: the round trip time that the server reports.</summary>
    public int RoundTripTime { get; set; } = 40;
}

public class PhotonView : Photon.MonoBehaviour
{
    public static PhotonView Get(Component component) { return component.GetComponent<PhotonView>(); }

    /// <summary>To All, and to MasterClient while this client is master, on the next frame; to Others, nobody here.</summary>
    public void RPC(string methodName, PhotonTargets target, params object[] parameters)
    {
        // Unlike PUN, where an All RPC, or a MasterClient RPC sent by the master client, runs on
        // this client at once inside RPC, here this client's own call only runs on the next frame.
        if (target == PhotonTargets.Others || target == PhotonTargets.MasterClient && !PhotonNetwork.isMasterClient)
        {
            PhotonNetwork.SentToOthers.Add(methodName);
            return;
        }
        PhotonNetwork.Later(() => Receive(methodName, parameters));
    }

    /// <summary>Stand-in's own: an RPC that arrives from the other player, on the next frame.</summary>
    public void ReceiveFromOther(string methodName, params object[] parameters) { PhotonNetwork.Later(() => Receive(methodName, parameters)); }

    void Receive(string methodName, object[] parameters)
    {
        if (this == null) return;
        foreach (var script in GetComponents<UnityEngine.MonoBehaviour>())
            foreach (var method in script.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                if (method.Name == methodName && method.IsDefined(typeof(PunRPC)))
                {
                    try { method.Invoke(script, parameters); }
                    catch (TargetInvocationException e) { Debug.LogError(e.InnerException); }
                }
    }
}

public static class PhotonNetwork
{
    static readonly List<(int frame, Action action)> pending = new List<(int, Action)>();
    static readonly List<RoomInfo> lobbyRooms = new List<RoomInfo>();
    static bool inLobby;
    static int nextPlayerId = 1;

    public static bool connected { get; private set; }
    public static bool inRoom { get { return room != null; } }
    public static Room room { get; private set; }
    public static PhotonPlayer player { get; private set; } = new PhotonPlayer(0, "", true);
    public static PhotonPlayer[] playerList { get { return room == null ? new[] { player } : room.players.ToArray(); } }
    public static bool isMasterClient { get { return player.IsMasterClient; } }
    public static string playerName { get { return player.NickName; } set { player.NickName = value; } }
    public static bool automaticallySyncScene;
    public static CloudRegionCode CloudRegion { get; private set; } = CloudRegionCode.none;
    public static NetworkingPeer networkingPeer { get; } = new NetworkingPeer();
    public static ServerSettings PhotonServerSettings { get; } = new ServerSettings();

    /// <summary>Stand-in's own: the region that the server's best-region answer gives.</summary>
    public static CloudRegionCode BestRegion = CloudRegionCode.asia;
    /// <summary>Stand-in's own: the names of the RPCs sent to the other player.</summary>
    public static readonly List<string> SentToOthers = new List<string>();

    internal static void Later(Action action)
    {
        if (Handler.instance == null)
        {
            var holder = new GameObject("PhotonMono");
            UnityEngine.Object.DontDestroyOnLoad(holder);
            Handler.instance = holder.AddComponent<Handler>();
        }
        lock (pending) pending.Add((Time.frameCount, action));
    }

    class Handler : UnityEngine.MonoBehaviour
    {
        internal static Handler instance;

        void Update()
        {
            List<(int frame, Action action)> due;
            lock (pending)
            {
                due = pending.Where(p => p.frame < Time.frameCount).ToList();
                pending.RemoveAll(due.Contains);
            }
            foreach (var item in due) item.action();
        }
    }

    static void Callback(string name, params object[] args) { EngineLoop.Broadcast(name, args); }

    public static bool ConnectUsingSettings(string gameVersion) { return ConnectToRegion(BestRegion, gameVersion); }

    public static bool ConnectToRegion(CloudRegionCode region, string gameVersion)
    {
        if (connected) return false;
        Later(() =>
        {
            connected = true;
            CloudRegion = region;
            Callback("OnConnectedToPhoton");
            Callback("OnConnectedToMaster");
        });
        return true;
    }

    public static bool JoinLobby(TypedLobby typedLobby)
    {
        if (!connected || inRoom) return false;
        Later(() =>
        {
            inLobby = true;
            Callback("OnJoinedLobby");
            Callback("OnReceivedRoomListUpdate");
        });
        return true;
    }

    public static RoomInfo[] GetRoomList() { return inLobby ? lobbyRooms.ToArray() : new RoomInfo[0]; }

    public static bool CreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby)
    {
        if (!connected || inRoom) return false;
        Later(() =>
        {
            if (lobbyRooms.Any(r => r.Name == roomName))
            {
                Callback("OnPhotonCreateRoomFailed", new object[] { new object[] { (short)32766, "A game with the specified id already exist." } });
                return;
            }
            room = new Room(string.IsNullOrEmpty(roomName) ? Guid.NewGuid().ToString() : roomName, roomOptions.MaxPlayers) { IsVisible = roomOptions.IsVisible, IsOpen = roomOptions.IsOpen };
            Enter(room);
            Callback("OnCreatedRoom");
            Callback("OnJoinedRoom");
        });
        return true;
    }

    public static bool JoinRoom(string roomName)
    {
        if (!connected || inRoom) return false;
        Later(() =>
        {
            var info = lobbyRooms.FirstOrDefault(r => r.Name == roomName);
            string refusal = info == null ? "Game does not exist" : !info.IsOpen ? "Game closed" : info.MaxPlayers > 0 && info.PlayerCount >= info.MaxPlayers ? "Game full" : null;
            if (refusal != null)
            {
                Callback("OnPhotonJoinRoomFailed", new object[] { new object[] { (short)32758, refusal } });
                return;
            }
            room = new Room(info.Name, info.MaxPlayers) { IsVisible = info.IsVisible, IsOpen = info.IsOpen };
            for (int i = 0; i < info.PlayerCount; i++) room.players.Add(new PhotonPlayer(nextPlayerId++, "player " + (i + 1), false));
            Enter(room);
            Callback("OnJoinedRoom");
        });
        return true;
    }

    static void Enter(Room joined)
    {
        inLobby = false;
        player = new PhotonPlayer(nextPlayerId++, player.NickName, true);
        joined.players.Add(player);
    }

    public static bool LeaveRoom(bool becomeInactive = true)
    {
        if (!inRoom) return false;
        Later(() =>
        {
            room = null;
            Callback("OnLeftRoom");
            Callback("OnConnectedToMaster");
        });
        return true;
    }

    /// <summary>Only the master client may close another player's connection.</summary>
    public static bool CloseConnection(PhotonPlayer kickPlayer)
    {
        if (!isMasterClient || kickPlayer == null || kickPlayer.IsLocal) return false;
        RemotePlayerLeaves(kickPlayer);
        return true;
    }

    /// <summary>
    /// automaticallySyncScene is ignored, so the scene loads only on this client. In PUN, when the
    /// master client loads a level with that flag set, the other clients in the room load it too.
    /// </summary>
    public static void LoadLevel(string levelName) { UnityEngine.SceneManagement.SceneManager.LoadScene(levelName); }
    public static AsyncOperation LoadLevelAsync(string levelName) { return UnityEngine.SceneManagement.SceneManager.LoadSceneAsync(levelName); }

    /// <summary>Stand-in's own: another client's room appears in (or, listed again, updates) the lobby list.</summary>
    public static void ListRemoteRoom(RoomInfo info)
    {
        lobbyRooms.RemoveAll(r => r.Name == info.Name);
        lobbyRooms.Add(info);
        if (inLobby) Later(() => Callback("OnReceivedRoomListUpdate"));
    }

    /// <summary>Stand-in's own: another client's room is gone from the lobby.</summary>
    public static void RemoveRemoteRoom(string name)
    {
        lobbyRooms.RemoveAll(r => r.Name == name);
        if (inLobby) Later(() => Callback("OnReceivedRoomListUpdate"));
    }

    /// <summary>Stand-in's own: a remote player joins the room this client is in.</summary>
    public static PhotonPlayer RemotePlayerJoins(string nickName)
    {
        var other = new PhotonPlayer(nextPlayerId++, nickName, false);
        Later(() =>
        {
            if (room == null) return;
            room.players.Add(other);
            Callback("OnPhotonPlayerConnected", other);
        });
        return other;
    }

    /// <summary>Stand-in's own: a remote player leaves the room; the next in line becomes master.</summary>
    public static void RemotePlayerLeaves(PhotonPlayer other)
    {
        Later(() =>
        {
            if (room == null || !room.players.Contains(other)) return;
            bool wasMaster = other.IsMasterClient;
            room.players.Remove(other);
            Callback("OnPhotonPlayerDisconnected", other);
            if (wasMaster) Callback("OnMasterClientSwitched", room.players.First());
        });
    }

    /// <summary>Stand-in's own: the server drops this client's connection.</summary>
    public static void DropConnection()
    {
        Later(() =>
        {
            connected = false;
            inLobby = false;
            room = null;
            // Only OnDisconnectedFromPhoton is sent. PUN, when an established connection is lost,
            // first sends OnConnectionFail with the cause.
            Callback("OnDisconnectedFromPhoton");
        });
    }

    /// <summary>Stand-in's own: back to a client that never connected, for a fresh start.</summary>
    public static void Reset()
    {
        lock (pending) pending.Clear();
        lobbyRooms.Clear();
        SentToOthers.Clear();
        connected = inLobby = false;
        room = null;
        player = new PhotonPlayer(0, "", true);
        CloudRegion = CloudRegionCode.none;
        networkingPeer.RoundTripTime = 40;
    }
}

namespace Photon
{
    /// <summary>Overrides only what a script needs; every callback arrives by name.</summary>
    public class PunBehaviour : MonoBehaviour
    {
        public virtual void OnConnectedToPhoton() { }
        public virtual void OnConnectedToMaster() { }
        public virtual void OnDisconnectedFromPhoton() { }
        public virtual void OnFailedToConnectToPhoton(DisconnectCause cause) { }
        public virtual void OnJoinedLobby() { }
        public virtual void OnLeftLobby() { }
        public virtual void OnReceivedRoomListUpdate() { }
        public virtual void OnCreatedRoom() { }
        public virtual void OnJoinedRoom() { }
        public virtual void OnLeftRoom() { }
        public virtual void OnPhotonCreateRoomFailed(object[] codeAndMsg) { }
        public virtual void OnPhotonJoinRoomFailed(object[] codeAndMsg) { }
        public virtual void OnPhotonPlayerConnected(PhotonPlayer newPlayer) { }
        public virtual void OnPhotonPlayerDisconnected(PhotonPlayer otherPlayer) { }
        public virtual void OnMasterClientSwitched(PhotonPlayer newMasterClient) { }
    }
}

namespace ExitGames.UtilityScripts
{
    /// <summary>Gives each player in the room an index in the order that they joined.</summary>
    public class PlayerRoomIndexing : Photon.PunBehaviour
    {
        public static PlayerRoomIndexing instance;
        void Awake() { instance = this; }
        public int GetRoomIndex(PhotonPlayer player) { return Array.IndexOf(PhotonNetwork.playerList.OrderBy(p => p.ID).ToArray(), player); }
    }
}
