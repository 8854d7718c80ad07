/*
 * Builds in code the object trees of the Boot, Menu and Gameplay scenes and a set of prefab
 * templates, and hands each scene builder to EngineLoop under its scene name. Start has to run
 * first. It registers the builders, builds the templates once under a holder that is kept across
 * loads, and then loads Boot. The builders share a few helpers. Node makes a parented, positioned
 * object; Picture, Label, LabelPro and Click add images, texts and buttons to it; Set writes
 * fields by reflection. Menu and Gameplay read the templates through the static fields roomRow,
 * playerRow, chatLine and sheep, so those fields have to be filled before either scene is built.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Firebase;
using Gameplay;
using PUNChat;
using PUNPackage;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The engine's part of the game: the scenes that the scripts load, built in code with just the
/// objects, names, child order, components, inspector values and button wiring that the scripts look
/// up. Sprites and clips are blank placeholders.
/// </summary>
public static class Layouts
{
    /// <summary>
    /// Start uses the same string to register the Boot builder and to load it, so the two can't
    /// drift apart.
    /// </summary>
    public const string BootScene = "Boot";
    /// <summary>
    /// The holder of the prefab templates, made once by BuildPrefabs. Unity gives no Awake or
    /// Update to components of objects that are inactive in the hierarchy, so the templates lie
    /// dormant under it.
    /// </summary>
    static GameObject prefabs;

    /// <summary>Registers the scenes and loads the boot scene on the next frame.</summary>
    public static void Start()
    {
        EngineLoop.RegisterScene(BootScene, Boot);
        EngineLoop.RegisterScene("Menu", Menu);
        EngineLoop.RegisterScene("Gameplay", Gameplay);
        // Has to come before the first load, because the Menu and Gameplay builders copy roomRow,
        // playerRow, chatLine and sheep into components. If it ran later they would copy nulls.
        using (EngineLoop.Building()) BuildPrefabs();
        // The load goes by name, so it reaches the Boot builder registered above.
        UnityEngine.SceneManagement.SceneManager.LoadScene(BootScene);
    }

    // Helpers

    public static GameObject Node(string name, Transform parent, float x = 0, float y = 0, bool active = true)
    {
        var go = new GameObject(name);
        // worldPositionStays false keeps the local values, so the anchored position set next is an
        // offset inside the parent's rect.
        go.transform.SetParent(parent, false);
        ((RectTransform)go.transform).anchoredPosition = new Vector2(x, y);
        // The node is deactivated only after it is parented and placed, so a node made inactive
        // still has its position.
        go.SetActive(active);
        return go;
    }

    /// <summary>
    /// Returns the added component, so a builder can add a component and keep it in one expression.
    /// </summary>
    static T With<T>(GameObject go) where T : Component { return go.AddComponent<T>(); }

    static Image Picture(string name, Transform parent, float x = 0, float y = 0, bool active = true)
    {
        var image = With<Image>(Node(name, parent, x, y, active));
        // Each image gets its own non-null sprite whose texture carries the node's name.
        image.sprite = Blank(name);
        return image;
    }

    static Text Label(string name, Transform parent, string text = "")
    {
        var label = With<Text>(Node(name, parent));
        // Legacy UI Text. The default "" leaves the label empty.
        label.text = text;
        return label;
    }

    static TextMeshProUGUI LabelPro(string name, Transform parent)
    {
        // The TextMeshPro text keeps its component default until a script writes it.
        return With<TextMeshProUGUI>(Node(name, parent));
    }

    static Button Click(string name, Transform parent, Action onClick, float x = 0, float y = 0)
    {
        var go = Node(name, parent, x, y);
        // The Image is added before the Button, so the button has a graphic to show.
        With<Image>(go);
        var button = With<Button>(go);
        // A null onClick leaves the button with no listener. The lambda adapts the Action to the
        // UnityEvent's listener type.
        if (onClick != null) button.onClick.AddListener(() => onClick());
        return button;
    }

    static Sprite Blank(string name)
    {
        // The sprite covers the whole 1×1 texture, with its pivot at the bottom-left corner.
        return Sprite.Create(new Texture2D(1, 1) { name = name }, new Rect(0, 0, 1, 1), Vector2.zero);
    }

    static List<Sprite> Frames(string name, int count)
    {
        var list = new List<Sprite>();
        // The names are numbered from 0: Frames("tree", 4) gives "tree 0" to "tree 3".
        for (int i = 0; i < count; i++) list.Add(Blank(name + " " + i));
        return list;
    }

    /// <summary>
    /// Index 0 is the normal skin and index 1 the noel one, matching GAMEMODE.NORMAL = 0 and NOEL =
    /// 1.
    /// </summary>
    static Sprite[] Pair(string name) { return new[] { Blank(name + " normal"), Blank(name + " noel") }; }

    /// <summary>An inspector value of a private serialized field.</summary>
    public static void Set(object target, string field, object value)
    {
        // Looks the field up on the runtime type. GetField does not return private fields declared
        // on a base class. A name that matches nothing gives null, and SetValue on it then throws
        // a NullReferenceException. A value of the wrong type throws an ArgumentException.
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(target, value);
    }

    static BoxCollider2D Box(GameObject go, float width, float height, bool trigger)
    {
        var box = With<BoxCollider2D>(go);
        box.size = new Vector2(width, height);
        // Trigger boxes mark zones that report overlaps. Non-trigger boxes are solid bodies.
        box.isTrigger = trigger;
        return box;
    }

    // Prefabs: kept, under an inactive holder, as assets are outside every scene

    static GameObject roomRow, playerRow, chatLine, sheep;

    static void BuildPrefabs()
    {
        prefabs = new GameObject("Prefabs");
        // Kept across scene loads, so the template references held by later scenes stay valid
        // through Boot, Menu and Gameplay.
        UnityEngine.Object.DontDestroyOnLoad(prefabs);
        prefabs.SetActive(false);

        roomRow = Node("Room row", prefabs.transform);
        var listing = With<RoomListing>(roomRow);
        // The join button has no listener here. The field names are the private serialized names
        // of RoomListing.
        Set(listing, "_joinRoomBtn", Click("Join btn", roomRow.transform, null));
        Set(listing, "_textRoom", Label("Room text", roomRow.transform));

        playerRow = Node("Player row", prefabs.transform);
        With<Image>(playerRow);
        var player = With<PlayerListing>(playerRow);
        // The kick button sits on the row object itself and uses the row's Image, added just
        // above, as its graphic.
        player.kickBtn = With<Button>(playerRow);
        player.namePlayer = Label("Player name", playerRow.transform);

        chatLine = Node("Chat line", prefabs.transform);
        With<Text>(chatLine);

        sheep = Node("Sheep", prefabs.transform);
        // An 80×80 solid box, unlike the trigger boxes of the boards and clouds.
        Box(sheep, 80, 80, false);
        var control = With<SheepControl>(sheep);
        control.speed = 1.5f;
        control.lowSpeed = 0.5f;
        Set(control, "image", With<Image>(sheep));
        var strength = Node("strength", sheep.transform);
        // Two labels under one "strength" node, in array order strength 1 and then strength 2.
        Set(control, "strengthText", new[] { Label("strength 1", strength.transform), Label("strength 2", strength.transform) });
        Set(control, "aniImpactImage", Picture("impact", sheep.transform, active: false));
        // Two anchor points 40 above and 40 below the sheep's centre, kept in the order up, down.
        Set(control, "posAni", new[] { Node("impact up", sheep.transform, 0, 40).transform, Node("impact down", sheep.transform, 0, -40).transform });

        // Iterating a transform yields only its direct children, so only the four templates are
        // registered, as "Prefabs/Room row", "Prefabs/Player row", "Prefabs/Chat line" and
        // "Prefabs/Sheep". Nested nodes such as "Join btn" are not.
        foreach (Transform prefab in prefabs.transform) EngineLoop.RegisterResource("Prefabs/" + prefab.name, prefab.gameObject);
    }

    // Boot: Master with the managers as its children, so they are kept

    static void Boot()
    {
        var master = new GameObject("Master");
        var t = master.transform;
        // The managers below are all children of this root.
        With<Master>(master).nameScene = "Menu";

        With<DatabaseManager>(Node("Database", t));
        With<FBManager>(Node("Facebook", t));
        BuildAssets(Node("Game asset", t));
        With<DOTweenManager>(Node("DOTween", t));

        var general = With<General>(Node("General", t));
        general.timeScalePanel = 0.3f;
        general.timeScaleButton = 0.2f;
        general.defaultName = "Player";
        general.defaultAvatar = Blank("default avatar");

        var load = Node("Load scene", t);
        // raycastTarget false keeps this full cover image from catching clicks meant for the UI
        // beneath it.
        With<Image>(load).raycastTarget = false;
        foreach (var side in new[] { "left", "right", "down" })
        {
            // Each side gets its off-screen offset: left (-1000, 0), right (1000, 0), down (0,
            // -1000).
            float awayX = side == "left" ? -1000 : side == "right" ? 1000 : 0, awayY = side == "down" ? -1000 : 0;
            var holder = Node(side + " cloud bg", load.transform);
            // The cloud starts at its away offset. Its holder's children are, in order, the cloud,
            // a "covered" node at the origin and an "away" node at the same offset as the cloud.
            Picture(side + " cloud", holder.transform, awayX, awayY);
            Node(side + " covered", holder.transform);
            Node(side + " away", holder.transform, awayX, awayY);
        }
        Picture("cover noel", load.transform);
        // Added only after the clouds and the cover exist under this node.
        With<LoadSceneManager>(load);

        var network = Node("Player network", t);
        With<PhotonView>(network);
        // The PhotonView is added to the same object before PlayerNetwork.
        With<PlayerNetwork>(network).nameSceneGameplay = "Gameplay";

        BuildMusic(Node("Music", t));

        var effects = Node("Effect bg", t);
        var up = Node("up", effects.transform, 0, 700);
        ((RectTransform)up.transform).sizeDelta = new Vector2(1000, 100);
        for (int i = 0; i < 5; i++)
        {
            Picture("effect " + (i + 1), up.transform);
            // Each pass adds one child, so GetChild(i) is the picture made just before it.
            With<EffectBG>(up.transform.GetChild(i).gameObject);
        }
        // The "down" node stays empty.
        Node("down", effects.transform, 0, -700);
        var effectControl = With<EffectBGControl>(effects);
        effectControl.start = 0.5f;
        effectControl.to = 1.5f;

        var noti = Node("Noti global", t);
        var notiManager = With<NotiGlobalManager>(noti);
        var panel = Node("noti panel global", noti.transform, active: false);
        LabelPro("noti text global", panel.transform);
        // The lambda captures notiManager, so the close button calls the manager on this same
        // object.
        Click("Close noti btn", panel.transform, () => notiManager.OnClickCloseNotiGlobalPanel());

        With<GoogleAdmobView>(Node("Admob", t));

        var lobby = With<LobbyNetwork>(Node("Lobby network", t));
        lobby.version = "1.0";
        // numb runs 0 to 3, equal to each region's index in the list.
        lobby.regionServer = new List<RegionServer>
        {
            new RegionServer { name = "Asia", cloudRegion = CloudRegionCode.asia, numb = 0 },
            new RegionServer { name = "Europe", cloudRegion = CloudRegionCode.eu, numb = 1 },
            new RegionServer { name = "USA", cloudRegion = CloudRegionCode.us, numb = 2 },
            new RegionServer { name = "Japan", cloudRegion = CloudRegionCode.jp, numb = 3 },
        };

        With<ChatNetwork>(Node("Chat network", t));
        With<GameAnalyticsManager>(Node("Analytics", t));

        var canvasLoad = Node("Canvas load game", t);
        Picture("check connection", canvasLoad.transform);
        // Added after the "check connection" picture exists under it.
        With<CanvasLoadGame>(canvasLoad);
    }

    static void BuildAssets(GameObject go)
    {
        var asset = With<GameAsset>(go);
        int[] strength = { 30, 60, 80, 1 };
        // The tables are read by index: sheep 0 has strength 30 and dame 10, sheep 1 has 60 and
        // 15, sheep 2 has 80 and 20, sheep 3 has 1 and 40.
        int[] dame = { 10, 15, 20, 40 };
        for (int i = 0; i < 4; i++)
        {
            // Fills entries 0 to 3 of the sheepDetail array that GameAsset already holds.
            var detail = asset.sheepDetail[i];
            detail.id = i;
            detail.idleSprite = Blank("sheep " + i + " idle");
            // Every sheep gets three frames each for moving down, moving up and jumping.
            detail.listGoDown = Frames("sheep " + i + " down", 3);
            detail.listGoUp = Frames("sheep " + i + " up", 3);
            detail.listJump = Frames("sheep " + i + " jump", 3);
            detail.strength = strength[i];
            detail.dame = dame[i];
        }
        asset.readySprite = Frames("ready", 4);
        asset.visiblySprite = Frames("visibly", 5);
        asset.treeSprite = Frames("tree", 4);
        asset.impactSprite = Frames("impact", 4);
        asset.ledSprite = Frames("led", 2);
        asset.bgOpponent = Pair("bg opponent");
        asset.bgPlayer = Pair("bg player");
        asset.bgGameplay = Pair("bg gameplay");
        asset.btnEmoji = Pair("btn emoji");
        asset.standingPos = Pair("standing");
        asset.winRainbow = Pair("win rainbow");
        asset.winStar0 = Pair("win star 0");
        asset.winStar1 = Pair("win star 1");
        asset.effectBg = Pair("effect bg");
    }

    /// <summary>
    /// The order of this list becomes the order of soundList.
    /// </summary>
    static readonly string[] Sounds =
    {
        "main_scene", "open_dialog", "btn_touch", "visibly", "select_land", "miss", "headbutt", "hp_up", "hp_down",
        "ready_go", "ready_123", "win", "lose", "next_turn", "sheep1", "sheep2", "dog", "mouse", "hihi1", "hihi2", "hihi3", "hihi4",
    };

    static void BuildMusic(GameObject go)
    {
        var music = With<MusicManager>(go);
        var musicHolder = Node("Background music", go.transform);
        var soundHolder = Node("Sound", go.transform);
        // Sound clips last 0.5 s. The three music clips, music1 to music3, last 60 s each.
        foreach (var name in Sounds) music.soundList.Add(Source(name, soundHolder.transform, 0.5f));
        for (int i = 1; i <= 3; i++) music.musicList.Add(Source("music" + i, musicHolder.transform, 60));
    }

    static Audio Source(string name, Transform parent, float seconds)
    {
        var source = With<AudioSource>(Node(name, parent));
        // A mono 44100 Hz clip of seconds × 44100 samples: 0.5 s gives 22050 and 60 s gives
        // 2646000. No sample data is set.
        source.clip = AudioClip.Create(name, (int)(seconds * 44100), 1, 44100, false);
        return new Audio { name = name, source = source };
    }

    // Menu: MenuController with its panel cover, the lobby and room canvases

    static void Menu()
    {
        var menu = new GameObject("Menu");
        With<MenuController>(menu);
        BuildClouds(Node("Background", menu.transform));
        // The cover starts inactive.
        Picture("panel cover", menu.transform, active: false);

        var lobbyCanvas = Node("Lobby canvas", menu.transform);
        var lobby = With<LobbyCanvas>(lobbyCanvas);
        Set(lobby, "_createRoom", Click("Create room btn", lobbyCanvas.transform, null));
        Set(lobby, "_inputField", With<InputField>(Node("Room name input", lobbyCanvas.transform)));
        Set(lobby, "_roomLayoutGroup", Node("Room list", lobbyCanvas.transform).transform);
        Set(lobby, "_roomListing", roomRow);
        // A room created from the lobby holds two players and is public.
        Set(lobby, "maxPlayersInRoom", 2);
        Set(lobby, "isRoomPrivate", false);

        var roomCanvas = Node("Room canvas", menu.transform);
        // A scale of zero hides the room canvas while it stays active, unlike the inactive nodes,
        // so its component is live from the start.
        roomCanvas.transform.localScale = Vector3.zero;
        var room = With<InRoomCanvas>(roomCanvas);
        room.nameRoom = Label("Room name", roomCanvas.transform);
        room.playerLayoutGroup = Node("Player list", roomCanvas.transform).transform;
        room.playerListing = playerRow;
        room.startBtn = Click("Start btn", roomCanvas.transform, null);
        room.leaveRoomBtn = Click("Leave btn", roomCanvas.transform, null);
        room.hostColor = new Color(1, 0.8f, 0.2f);
        room.norColor = Color.white;
        room.sendMessageBtn = Click("Send btn", roomCanvas.transform, null);
        room.inputTextChat = With<InputField>(Node("Chat input", roomCanvas.transform));
        room.contentChat = Node("Chat content", roomCanvas.transform).transform;
        // The chat line template is handed over for cloning, not a scene object.
        room.Message = chatLine;
    }

    static void BuildClouds(GameObject background)
    {
        var sky = Node("Sky", background.transform);
        ((RectTransform)sky.transform).sizeDelta = new Vector2(1200, 400);
        for (int i = 0; i < 3; i++)
        {
            var cloud = Picture("Cloud " + (i + 1), sky.transform).gameObject;
            With<Animator>(cloud).enabled = false;
            // A 1×1 trigger box, so the clouds report overlaps instead of colliding.
            Box(cloud, 1, 1, true);
            var control = With<CloudControl>(cloud);
            // Each cloud gets three distinct placeholder sprites.
            control.sprite = new[] { Blank("cloud a"), Blank("cloud b"), Blank("cloud c") };
        }
        // World units: the sky canvas is scaled down, as the engine's canvas scaler would.
        var end = Node("end cloud", sky.transform, 8);
        // The tag lets collision code recognise this object without a component.
        end.tag = "end cloud";
        // A thin trigger strip 1000 tall, so a cloud reaches it at any height.
        Box(end, 1, 1000, true);
    }

    // Gameplay: the match

    static void Gameplay()
    {
        var control = With<SceneControl>(new GameObject("Scene control"));
        // The sheep template, not a scene object.
        control.sheepPerfab = sheep;
        control.timeSpawn = 3;
        control.timeAniSpawn = 0.5f;
        control.timeWarning = 1;
        control.totalHp = 100;

        var view = BuildSceneView();
        var menu = BuildMenuGameplay();

        With<AIControl>(new GameObject("AI"));

        var networkControl = new GameObject("Network control");
        // Arguments run left to right, so the PhotonView is added after SceneControlNetwork and
        // then stored in its private field.
        Set(With<SceneControlNetwork>(networkControl), "_photonView", With<PhotonView>(networkControl));
        var networkView = new GameObject("Network view");
        var viewNetwork = With<SceneViewNetwork>(networkView);
        Set(viewNetwork, "_photonView", With<PhotonView>(networkView));

        // Child 0 is "Background", the first node BuildSceneView puts under its root. Reordering
        // that root's children would move these buttons elsewhere.
        var bg = view.transform.GetChild(0);
        // One press shows the emoji locally and sends it to the other player.
        Click("Emoji btn", bg, () => { view.ShowEmoji(true); viewNetwork.ShowEmojiForCompetitor(); }, 400, 0);
        Click("Exit btn", bg, () => menu.OnClickExitBtn(), -400, 600);
    }

    static SceneView BuildSceneView()
    {
        var root = new GameObject("Scene view");
        var bg = Picture("Background", root.transform).gameObject;
        Picture("Tree", bg.transform, -450, 0).gameObject.AddComponent<TreeControl>();

        var lane = Node("Lane", bg.transform);
        // Shared by the lane buttons and the spawn points, so button l lines up with spawn lane l.
        float[] laneX = { -300, -100, 100, 300 };
        for (int i = 0; i < 4; i++)
        {
            // The lane buttons sit at y -560 with no listener, and each has a "cool down slot"
            // child.
            var button = Click("Lane btn " + (i + 1), lane.transform, null, laneX[i], -560);
            Node("cool down slot", button.transform);
        }
        var coolDown = Picture("cool down", lane.transform, active: false);
        // The Label supplies the Text that ClockManager writes into.
        With<ClockManager>(Label("clock", coolDown.transform).gameObject);
        // Picture adds the Image before SelectLaneEffect, whose Awake reads the Image and its
        // colour.
        Picture("select lane", coolDown.transform).gameObject.AddComponent<SelectLaneEffect>();
        for (int i = 1; i <= 2; i++)
        {
            var effect = Node("Spawn effect " + i, lane.transform);
            var spawn = With<EffectSpawnSheep>(effect);
            spawn.visibly = Picture("visibly", effect.transform, active: false).gameObject;
            // The first effect belongs to player 1 and the second to player 2. Each one's
            // "visibly" picture starts inactive.
            spawn.isPlayer1 = i == 1;
        }

        var player = Node("Player", bg.transform);
        // Two boards, "Player 1" and "Player 2". Only the first is built as player 1.
        for (int i = 1; i <= 2; i++) BuildBoard(Node("Player " + i, player.transform), i == 1);
        for (int i = 1; i <= 2; i++)
        {
            // Player 1's spawn row is at y -400 and player 2's at 400. Each holds four lane points
            // at laneX.
            var row = Node("Sheep spawn pos " + i, player.transform, 0, i == 1 ? -400 : 400);
            for (int l = 0; l < 4; l++) Node("Spawn lane " + (l + 1), row.transform, laneX[l]);
        }

        Picture("Ready", root.transform, active: false);
        Label("debug text", root.transform).gameObject.SetActive(false);
        // SceneView is added last, after its whole tree exists.
        return With<SceneView>(root);
    }

    /// <summary>One side's board: its base (health and the far-edge remover), queue and profile.</summary>
    static void BuildBoard(GameObject board, bool isPlayer1)
    {
        // Player 1 gets -1 (bottom) and player 2 gets +1 (top). Every y offset is multiplied by
        // it, so player 1's heart sits at y -300 and player 2's at 300.
        float side = isPlayer1 ? -1 : 1;
        var heart = Node("Heart bg", board.transform, 450, side * 300);
        // The heart starts full.
        Picture("heart", heart.transform).fillAmount = 1;
        LabelPro("hp text", heart.transform);
        LabelPro("loss hp text", heart.transform);
        Node("loss from", heart.transform);
        // "loss to" sits 60 above "loss from".
        Node("loss to", heart.transform, 0, 60);

        var heal = Node("Heal colli", board.transform, 0, side * 480);
        // Lane l's impact picture is at x -300 + 200·l, giving -300, -100, 100 and 300, the same
        // as laneX.
        for (int l = 0; l < 4; l++) Picture("impact lane " + (l + 1), heal.transform, -300 + 200 * l, active: false);
        Box(heal, 1000, 40, true);
        var health = With<HealthControl>(heal);
        health.isPlayer1 = isPlayer1;
        health.timeAniEffect = 0.3f;

        var edge = Node("Destroy edge", board.transform, 0, side * 540);
        // A trigger at ±540, past the heal zone at ±480 on the same side.
        Box(edge, 1000, 40, true);
        Set(With<DestroyEnemy>(edge), "isPlayer1", isPlayer1);

        var next = Node("Sheep next", board.transform, -450, side * 300);
        // Player 1 gets four queue slots and player 2 one. Slots step by -side·70: for player 1
        // they sit at y 0, 70, 140 and 210. Only slot 1 has the standing and arrow pictures ahead
        // of its next sheep.
        for (int slot = 0; slot < (isPlayer1 ? 4 : 1); slot++)
        {
            var place = Node("slot " + (slot + 1), next.transform, 0, -side * 70 * slot);
            if (slot == 0)
            {
                Picture("standing", place.transform);
                Picture("arrow", place.transform);
            }
            With<SheepAni>(Picture("next sheep", place.transform).gameObject);
        }

        // The profile sits at x 300, y ±600. Its chat box starts inactive.
        var profile = Node("profile", board.transform, 300, side * 600);
        Picture("profile bg", profile.transform);
        Picture("avatar", profile.transform);
        Picture("chat box", profile.transform, active: false);
        Label("name", profile.transform);
    }

    static MenuGameplayManager BuildMenuGameplay()
    {
        var root = new GameObject("Menu gameplay");
        var menu = With<MenuGameplayManager>(root);
        var t = root.transform;
        // The gameplay menu has its own inactive cover.
        Picture("panel cover", t, active: false);

        var result = Node("Result Panel", t);
        var win = Node("Win", result.transform);
        Picture("youwon", win.transform);
        Picture("led", win.transform);
        Picture("win_rainbow", win.transform);
        Picture("win star 1", win.transform);
        Picture("win star 2", win.transform);
        Picture("Lose", result.transform);
        var again = Node("PlayAgain group", result.transform);
        Click("PlayAgain Btn", again.transform, () => menu.OnClickPlayAgainBtn());
        // Home and, further down, Decline both call the same cancel handler.
        Click("Home Btn", result.transform, () => menu.OnClickCancelPlayAgainBtn());

        var request = Node("Request Panel", t);
        LabelPro("Text Noti", request.transform);
        var buttons = Node("Btn Panel", request.transform);
        Click("Accept Btn", buttons.transform, () => menu.OnClickAcceptBtn());
        Click("Decline Btn", buttons.transform, () => menu.OnClickCancelPlayAgainBtn());

        var warning = Node("Warning Panel", t);
        Click("End game Btn", warning.transform, () => menu.OnClickEndGameBtn());
        // The warning panel's buttons end the game or resume it.
        Click("Resume Btn", warning.transform, () => menu.OnClickResumeBtn());
        return menu;
    }
}
