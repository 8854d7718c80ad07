/*
 * Drives the lobby, room, chat and networked match through the engine loop, with each test
 * starting from Play.Boot so no state carries between tests. The Rows and TextOf helpers read UI
 * lists back as their child objects and texts, so the assertions check what a player would see.
 * Remote rooms, players and RPCs are injected through PhotonNetwork and PhotonView calls, and
 * EngineLoop runs frames until the game reacts. NetworkMatch builds a two-player match that is
 * already in the Gameplay scene, and the last two tests share it.
 */
using System.Linq;
using ExitGames.Client.Photon.Chat;
using Gameplay;
using PUNPackage;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class OnlineTests
{
    static Text TextOf(GameObject go, string name) { return Master.GetChildByName(go, name).GetComponent<Text>(); }
    /// <summary>
    /// Returns the list's direct children in hierarchy order, so index 0 is the first row shown.
    /// </summary>
    static GameObject[] Rows(string list) { return Play.Find(list).transform.Cast<Transform>().Select(t => t.gameObject).ToArray(); }

    /// <summary>
    /// Types the name, clicks create and fails the test unless the client is in the room and the
    /// player list has a row within RunUntil's limit of 2.
    /// </summary>
    static void CreateRoom(string name)
    {
        Play.Find("Room name input").GetComponent<InputField>().text = name;
        Play.Click("Create room btn");
        Assert.True(EngineLoop.RunUntil(() => PhotonNetwork.inRoom && Rows("Player list").Length > 0, 2));
    }

    [Fact]
    public void TheLobbyMirrorsTheRoomListAndJoinsOrRefuses()
    {
        Play.Boot();
        // The default region is asia at index 0. Index 2 maps to us and eu maps to 1, while kr has
        // no index, so converting it throws.
        Assert.Equal(CloudRegionCode.asia, Master.lobbyNetwork.EnumRegion);
        Assert.Equal(0, Master.lobbyNetwork.NumbRegion);
        Assert.Equal(CloudRegionCode.us, Master.lobbyNetwork.EnumRegionConvert(2));
        Assert.Equal(1, Master.lobbyNetwork.NumbRegionConvert(CloudRegionCode.eu));
        Assert.Throws<System.ArgumentOutOfRangeException>(() => Master.lobbyNetwork.NumbRegionConvert(CloudRegionCode.kr));

        // A room with IsVisible false never gets a row. The others show as "name players/max" in
        // listing order.
        PhotonNetwork.ListRemoteRoom(new RoomInfo("Arena", 1, 2));
        PhotonNetwork.ListRemoteRoom(new RoomInfo("Full", 2, 2));
        PhotonNetwork.ListRemoteRoom(new RoomInfo("Hidden", 1, 2) { IsVisible = false });
        EngineLoop.Run(0.1f);
        Assert.Equal(new[] { "Arena 1/2", "Full 2/2" }, Rows("Room list").Select(r => TextOf(r, "Room text").text));

        // Listing a known name again updates its row in place rather than adding one, and removing
        // Full drops its row.
        PhotonNetwork.ListRemoteRoom(new RoomInfo("Arena", 0, 2));
        PhotonNetwork.RemoveRemoteRoom("Full");
        EngineLoop.Run(0.1f);
        Assert.Equal(new[] { "Arena 0/2" }, Rows("Room list").Select(r => TextOf(r, "Room text").text));

        // Full is listed again after Arena, so it sits at row 1. Joining it at 2/2 is refused with
        // a log line, and the client stays out of any room.
        PhotonNetwork.ListRemoteRoom(new RoomInfo("Full", 2, 2));
        EngineLoop.Run(0.1f);
        EngineLoop.Click(Master.GetChildByName(Rows("Room list")[1], "Join btn"));
        EngineLoop.Run(0.1f);
        Assert.True(Play.Logged("Game full"));
        Assert.False(PhotonNetwork.inRoom);

        // Creating a room under a name already listed passes the local check but is refused with
        // the duplicate-id message.
        Play.Find("Room name input").GetComponent<InputField>().text = "Arena";
        Play.Click("Create room btn");
        EngineLoop.Run(0.1f);
        Assert.True(Play.Logged("room can be created"));
        Assert.True(Play.Logged("A game with the specified id already exist."));

        // A successful join shows the room name and hides the lobby by scaling its canvas to zero.
        EngineLoop.Click(Master.GetChildByName(Rows("Room list")[0], "Join btn"));
        Assert.True(EngineLoop.RunUntil(() => PhotonNetwork.inRoom, 1));
        Assert.Equal("Arena", Play.Find("Room name").GetComponent<Text>().text);
        Assert.Equal(Vector3.zero, LobbyCanvas.Instance.transform.localScale);

        // In Facebook login mode, dropping the connection makes the lobby reconnect on its own and
        // use the Facebook user id as the player name.
        Master.general.loginMode = LOGINMODE.FACEBOOK;
        Master.fbManager.idUser = "u1";
        PhotonNetwork.DropConnection();
        Assert.True(EngineLoop.RunUntil(() => !Master.lobbyNetwork.isConnectedToMaster, 1));
        Assert.True(EngineLoop.RunUntil(() => Master.lobbyNetwork.isConnectedToMaster, 1));
        Assert.Equal("u1", PhotonNetwork.playerName);
    }

    [Fact]
    public void TheRoomShowsItsPlayersMarksTheHostAndStarts()
    {
        Play.Boot();
        CreateRoom("Den");
        // The new room starts visible, and its canvas is shown at scale one.
        Assert.True(PhotonNetwork.room.IsVisible);
        Assert.Equal("Den", Play.Find("Room name").GetComponent<Text>().text);
        Assert.Equal(Vector3.one, InRoomCanvas.Instance.transform.localScale);
        var other = PhotonNetwork.RemotePlayerJoins("Bob");
        // After the row count reaches 2, one more step lets the rows get their colours and button
        // states before they are read.
        Assert.True(EngineLoop.RunUntil(() => Rows("Player list").Length == 2, 1));
        EngineLoop.Step();
        var rows = Rows("Player list");
        Assert.Equal("Bob", TextOf(rows[1], "Player name").text);
        // The host's own row comes first with hostColor and cannot be clicked, while Bob's row
        // uses norColor and is clickable.
        Assert.Equal(InRoomCanvas.Instance.hostColor, rows[0].GetComponent<Image>().color);
        Assert.Equal(InRoomCanvas.Instance.norColor, rows[1].GetComponent<Image>().color);
        Assert.False(rows[0].GetComponent<Button>().interactable);
        Assert.True(rows[1].GetComponent<Button>().interactable);

        // Clicking another player's row removes that player, so both the list and the room's count
        // fall back to 1.
        EngineLoop.Click(rows[1]);
        Assert.True(EngineLoop.RunUntil(() => Rows("Player list").Length == 1, 1));
        Assert.Equal(1, PhotonNetwork.room.PlayerCount);

        // Leaving brings back the lobby, and publishing to the left room's chat channel then
        // returns false.
        Play.Click("Leave btn");
        Assert.True(EngineLoop.RunUntil(() => !PhotonNetwork.inRoom, 1));
        Assert.Equal(Vector3.one, LobbyCanvas.Instance.transform.localScale);
        Assert.False(Master.chatNetwork.chatClient.PublishMessage("Den", "still here?"));

        // A host alone can still start: the click closes the room at once, then Gameplay loads and
        // deals three random sheep.
        CreateRoom("Den");
        Assert.Single(Rows("Player list"));
        Play.Click("Start btn");
        Assert.False(PhotonNetwork.room.IsOpen);
        Assert.True(EngineLoop.RunUntil(() => EngineLoop.ActiveScene == "Gameplay", 1));
        Assert.True(EngineLoop.RunUntil(() => SceneControl.Instance.listRandomSheep1.Count == 3, 1));
    }

    class Listener : IChatClientListener
    {
        public string got;
        public void DebugReturn(ExitGames.Client.Photon.DebugLevel level, string message) { }
        public void OnDisconnected() { }
        public void OnConnected() { }
        public void OnChatStateChange(ChatState state) { }
        public void OnGetMessages(string channelName, string[] senders, object[] messages) { got = senders[0] + ": " + messages[0]; }
        public void OnPrivateMessage(string sender, object message, string channelName) { got = sender + ": " + message; }
        public void OnSubscribed(string[] channels, bool[] results) { }
        public void OnUnsubscribed(string[] channels) { }
        public void OnStatusUpdate(string user, int status, bool gotMessage, object message) { }
    }

    [Fact]
    public void RoomChatReachesTheChannelAndPrivateMessagesReachTheirReader()
    {
        // Bob is a second ChatClient in this process. Service has to be called to pump its
        // incoming messages, and subscribing to the room's name puts him on the room's channel.
        Play.Boot();
        Assert.True(Master.chatNetwork.isChatReady);
        CreateRoom("Chatty");
        var me = Master.chatNetwork.chatClient.UserId;
        var listener = new Listener();
        var other = new ChatClient(listener);
        other.Connect("", "1.0", new AuthenticationValues("bob"));
        other.Service();
        other.Subscribe(new[] { "Chatty" });

        // Sending clears the input box. The chat list then holds the line added on joining the
        // channel, followed by the sent message, both prefixed with the local chat user id.
        Play.Find("Chat input").GetComponent<InputField>().text = "hello";
        Play.Click("Send btn");
        EngineLoop.Step();
        Assert.Equal("", Play.Find("Chat input").GetComponent<InputField>().text);
        Assert.Equal(new[] { me + ":  joined", me + ": hello" }, Rows("Chat content").Select(r => r.GetComponent<Text>().text));
        other.Service();
        Assert.Equal(me + ": hello", listener.got);

        // A private message goes to the OnReceiveMessage callback as (sender, message, channel)
        // rather than into the room chat list.
        string received = null;
        Master.chatNetwork.OnReceiveMessage = (sender, message, channel) => received = sender + " " + message;
        other.SendPrivateMessage(me, "rematch?");
        EngineLoop.Step();
        Assert.Equal("bob rematch?", received);
        // SendMessageToOther replies privately, so Bob receives it through OnPrivateMessage.
        Master.chatNetwork.SendMessageToOther("bob", "sure");
        other.Service();
        Assert.Equal(me + ": sure", listener.got);
    }

    /// <summary>Host of a room that the other player joins; the match starts once both report loaded.</summary>
    static (SceneControl control, PhotonView view, PhotonPlayer other) NetworkMatch()
    {
        Play.Boot();
        // Random play with a Facebook identity: the Graph gives "me" a friend "bob" named Bob,
        // which becomes player 2's shown name.
        Master.general.playMode = PLAYMODE.PLAYWITHRANDOM;
        Master.general.loginMode = LOGINMODE.FACEBOOK;
        Master.fbManager.idUser = "me";
        Facebook.Unity.FB.SetGraph("me", new Facebook.Unity.GraphUser { id = "me", name = "Me" }, new Facebook.Unity.GraphUser { id = "bob", name = "Bob" });
        Master.databaseManager.userData = new Firebase.UserData(0, 0);
        CreateRoom("Duel");
        var other = PhotonNetwork.RemotePlayerJoins("bob");
        // A second player joining makes the host go to Gameplay on its own and close and hide the
        // room so no one else joins.
        Assert.True(EngineLoop.RunUntil(() => EngineLoop.ActiveScene == "Gameplay" && SceneControl.Instance != null, 3));
        Assert.False(PhotonNetwork.room.IsOpen);
        Assert.False(PhotonNetwork.room.IsVisible);
        // No sheep are dealt until the other player reports loaded. Even after that report,
        // nothing starts while the round-trip time is 150, and the deal of three follows once it
        // drops to 40.
        EngineLoop.Run(0.5f);
        Assert.Empty(SceneControl.Instance.listRandomSheep1);
        PhotonNetwork.networkingPeer.RoundTripTime = 150;
        Master.playerNetwork._photonView.ReceiveFromOther("RPC_LoadGameScene");
        EngineLoop.Run(0.5f);
        Assert.Empty(SceneControl.Instance.listRandomSheep1);
        PhotonNetwork.networkingPeer.RoundTripTime = 40;
        Assert.True(EngineLoop.RunUntil(() => SceneControl.Instance.listRandomSheep1.Count == 3, 2));
        Assert.Equal("Bob", Master.GetChildByName(Play.Find("Player 2"), "name").GetComponent<Text>().text);
        // Returns the match's scene control, the view that carries the match RPCs, and the remote
        // player so a test can make them leave.
        return (SceneControl.Instance, Play.Find("Network control").GetComponent<PhotonView>(), other);
    }

    [Fact]
    public void TwoPlayersPlayAMatchThroughTheServer()
    {
        var (control, view, other) = NetworkMatch();
        Assert.Contains("RPC_StartGame", PhotonNetwork.SentToOthers);
        // The other's start call passes 2, which becomes the first entry of the other's sheep
        // list.
        view.ReceiveFromOther("RPC_StartGame", 2);
        Assert.True(EngineLoop.RunUntil(() => control.ableSelectLane, 6));
        Assert.Equal(2, control.listRandomSheep2[0]);

        // Receiving the other's choice (3, 1) spawns one sheep with id 2 at player 2's spawn point
        // 3, and the host sends its own choice as well.
        view.ReceiveFromOther("RPC_SendNextSheepChoice", 3, 1);
        Assert.True(EngineLoop.RunUntil(() => SceneControl.sceneView.posSpawnPlayer2[3].childCount == 1, 6));
        Assert.Equal(2, SceneControl.sceneView.posSpawnPlayer2[3].GetChild(0).GetComponent<SheepControl>().id);
        Assert.Contains("RPC_SendNextSheepChoice", PhotonNetwork.SentToOthers);

        // A round without the other's choice spawns nothing on its side.
        Assert.True(EngineLoop.RunUntil(() => Play.Find("debug text").activeSelf, 6));
        // The count is summed over every spawn point of player 2, so the missed round adds nothing
        // anywhere.
        Assert.Equal(1, SceneControl.sceneView.posSpawnPlayer2.Sum(p => p.childCount));

        // Clearing the sent list first lets the next check see only what the emoji click sends.
        PhotonNetwork.SentToOthers.Clear();
        Play.Click("Emoji btn");
        Assert.Contains("RPC_ShowEmoji", PhotonNetwork.SentToOthers);
        Play.Find("Network view").GetComponent<PhotonView>().ReceiveFromOther("RPC_ShowEmoji");
        EngineLoop.Step();
        Assert.True(Master.GetChildByName(Play.Find("Player 2"), "chat box").activeSelf);

        // When the other player leaves, the host wins at once. During the following 10 seconds no
        // more RPCs are sent.
        PhotonNetwork.RemotePlayerLeaves(other);
        Assert.True(EngineLoop.RunUntil(() => Play.Find("Result Panel").activeSelf, 1));
        Assert.True(Play.Find("Win").activeSelf);
        PhotonNetwork.SentToOthers.Clear();
        EngineLoop.Run(10);
        Assert.Empty(PhotonNetwork.SentToOthers);
        // The win is written to this user's database record. Settle waits for both counters to
        // read 1, and the check repeats after 2 more seconds to show they are not counted twice.
        var record = Firebase.Database.FirebaseDatabase.DefaultInstance.RootReference.Child("UsersData/me");
        bool Counted() { var r = record.GetValueAsync().Result; return Equals(r.Child("gameWinIn20").Value, 1L) && Equals(r.Child("totalGame").Value, 1L); }
        Assert.True(Play.Settle(Counted));
        EngineLoop.Run(2);
        Assert.True(Counted());

        Play.Click("Home Btn");
        Assert.True(EngineLoop.RunUntil(() => EngineLoop.ActiveScene == "Menu", 3));
        Assert.False(PhotonNetwork.inRoom);
    }

    [Fact]
    public void TheOthersChoicesAreCheckedAndARematchReloadsThroughTheMaster()
    {
        var (control, view, other) = NetworkMatch();
        // A start value of 9 leaves the other's first sheep at 0. The choices (4, 1) and (1, 7)
        // are not accepted either, so the other's turn stays unfinished.
        view.ReceiveFromOther("RPC_StartGame", 9);
        view.ReceiveFromOther("RPC_SendNextSheepChoice", 4, 1);
        view.ReceiveFromOther("RPC_SendNextSheepChoice", 1, 7);
        EngineLoop.Step();
        Assert.Equal(0, control.listRandomSheep2[0]);
        Assert.False(control.isCompetitorSendDone);
        // Only the valid choice (1, 3) marks the other as done and sets laneChoosing to {2, 1}.
        view.ReceiveFromOther("RPC_SendNextSheepChoice", 1, 3);
        EngineLoop.Step();
        Assert.True(control.isCompetitorSendDone);
        Assert.Equal(new[] { 2, 1 }, control.laneChoosing);

        var viewNetwork = Play.Find("Network view").GetComponent<PhotonView>();
        // The other's rematch request shows the answer buttons. Accepting reloads the match, so a
        // new SceneControl replaces the old one.
        viewNetwork.ReceiveFromOther("RPC_OnClickPlayAgainBtn");
        EngineLoop.Step();
        Assert.True(Play.Find("Btn Panel").activeInHierarchy);
        Play.Click("Accept Btn");
        Assert.True(EngineLoop.RunUntil(() => SceneControl.Instance != control && SceneControl.Instance != null, 3));

        // In the reloaded match, a choice arriving while the round-trip time is 250 sends the
        // player back to the menu with the global network notice.
        PhotonNetwork.networkingPeer.RoundTripTime = 250;
        Play.Find("Network control").GetComponent<PhotonView>().ReceiveFromOther("RPC_SendNextSheepChoice", 1, 1);
        Assert.True(EngineLoop.RunUntil(() => EngineLoop.ActiveScene == "Menu", 3));
        Assert.True(Play.Find("noti panel global").activeSelf);
        Assert.Equal("Your network had some problems :(", Play.Find("noti text global").GetComponent<TMPro.TextMeshProUGUI>().text);
    }
}
