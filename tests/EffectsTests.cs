/*
 * Exercises the game's sound and music manager, global notice panel, drifting clouds, Noel
 * background effects, next-sheep queue, tween helpers, sprite animation, bootstrap singleton and
 * Photon utility scripts through a scripted engine loop. Seven tests start with Play.Boot and two
 * with Play.Fresh, then advance time with EngineLoop.Run, RunUntil or Step and check objects found
 * by name through Play.Find. Every RunUntil result is asserted true, so each condition must hold
 * before its time limit runs out. Managers are reached through Master's static members, and the
 * gameplay tests through SceneControl.Instance and SceneControl.sceneView.
 */
using System.Collections.Generic;
using System.Linq;
using ExitGames.UtilityScripts;
using Gameplay;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

public class EffectsTests
{
    /// <summary>
    /// Each sound tested here has an object of the same name carrying its AudioSource, so isPlaying
    /// can be checked per sound name.
    /// </summary>
    static AudioSource Source(string name) { return Play.Find(name).GetComponent<AudioSource>(); }

    [Fact]
    public void MusicPlaysByNameStopsPausesAndKeepsSilentWhenOff()
    {
        Play.Boot();
        var music = Master.musicManager;
        // Clears whatever the boot left playing, so listCurrentSound holds only what this test
        // starts.
        music.StopCurrentSound();
        Assert.NotNull(music.PlaySound("win"));
        Assert.True(Source("win").isPlaying);
        Assert.Contains(music.listCurrentSound, a => a.name == "win");
        // Within 0.6 of playing, the win entry is dropped from listCurrentSound, so the list does
        // not keep sounds that are no longer current.
        EngineLoop.Run(0.6f);
        Assert.DoesNotContain(music.listCurrentSound, a => a.name == "win");

        music.PlaySound("headbutt", true);
        // The third argument true on miss leaves miss as the only current sound and headbutt
        // stopped, although headbutt was started just before.
        music.PlaySound("miss", false, true);
        Assert.False(Source("headbutt").isPlaying);
        Assert.Equal(new[] { "miss" }, music.listCurrentSound.Select(a => a.name));
        music.PlaySoundBtn();
        Assert.True(Source("btn_touch").isPlaying);
        music.PlayEmojiSound();
        // Exactly one of hihi1 to hihi4 plays, so the emoji sound picks a single variant out of
        // four.
        Assert.Single(Enumerable.Range(1, 4), i => Source("hihi" + i).isPlaying);

        music.PlayMusic("music1", true);
        // After music1 was started, PlayGameplayMusic leaves exactly one of music1 to music3
        // playing and one entry in listCurrentMusic; its index is kept in playing for the pause
        // checks.
        music.PlayGameplayMusic();
        var playing = Enumerable.Range(1, 3).Where(i => Source("music" + i).isPlaying).ToList();
        Assert.Single(playing);
        Assert.Single(music.listCurrentMusic);
        // Pausing with true stops the same track and pausing with false resumes it;
        // StopCurrentMusic then stops it and empties the list.
        music.PauseCurrentMusic(true);
        Assert.False(Source("music" + playing[0]).isPlaying);
        music.PauseCurrentMusic(false);
        Assert.True(Source("music" + playing[0]).isPlaying);
        music.StopCurrentMusic();
        Assert.False(Source("music" + playing[0]).isPlaying);
        Assert.Empty(music.listCurrentMusic);

        // An unknown name returns null and writes the "cannot find ui audio" log line with the
        // name appended.
        Assert.Null(music.PlaySound("nope"));
        Assert.True(Play.Logged("cannot find ui audio nope"));
        music.StopCurrentSound();
        // With both switches off, PlaySound and PlayMusic return null and neither source plays.
        music.ableSoundAudio = music.ableMusicAudio = false;
        Assert.Null(music.PlaySound("win"));
        Assert.Null(music.PlayMusic("music2"));
        Assert.False(Source("win").isPlaying || Source("music2").isPlaying);
    }

    [Fact]
    public void TheNoticeOpensWithItsTextAndClosesOnItsButton()
    {
        Play.Boot();
        Master.notiGlobalManager.DisplayNotiGlobalPanel("Server is busy");
        var panel = Play.Find("noti panel global");
        Assert.True(panel.activeSelf);
        Assert.Equal("Server is busy", Play.Find("noti text global").GetComponent<TMPro.TextMeshProUGUI>().text);
        // After 0.4 the panel's scale has reached one, so its opening scale animation is finished.
        EngineLoop.Run(0.4f);
        Assert.Equal(Vector3.one, panel.transform.localScale);
        Play.Click("Close noti btn");
        // The close button hides the panel within one second and leaves the menu's panelCover
        // inactive.
        Assert.True(EngineLoop.RunUntil(() => !panel.activeSelf, 1));
        Assert.False(MenuController.Instance.panelCover.activeSelf);
    }

    [Fact]
    public void CloudsDriftAtEasedRandomSpeedsAndRespawnAfterTheEndMarker()
    {
        Play.Boot();
        var cloud = Play.Find("Cloud 1").GetComponent<CloudControl>();
        // The cloud counts as started once its Animator is enabled, which must happen within 4.
        Assert.True(EngineLoop.RunUntil(() => cloud.GetComponent<Animator>().enabled, 4));
        Assert.Contains(cloud.GetComponent<Image>().sprite, cloud.sprite);
        // Each start places the cloud at a y between -200 and 200 and shows one of the sprites
        // from its own sprite array.
        Assert.InRange(cloud.transform.localPosition.y, -200, 200);
        var speeds = new HashSet<float>();
        // Every frame's speed is added to a set until the speed reaches zero with the Animator
        // off; more than ten distinct values means the speed keeps changing during the drift
        // instead of staying fixed.
        Assert.True(EngineLoop.RunUntil(() => { speeds.Add(cloud.speed); return cloud.speed == 0 && !cloud.GetComponent<Animator>().enabled; }, 200));
        Assert.True(speeds.Count > 10);
        // The drift ends past x 6, after which the cloud is put back at x 0 within 4 with its
        // Animator enabled again.
        Assert.True(cloud.transform.localPosition.x > 6);
        Assert.True(EngineLoop.RunUntil(() => cloud.transform.localPosition.x == 0, 4));
        Assert.True(cloud.GetComponent<Animator>().enabled);
    }

    [Fact]
    public void NoelEffectsFallTurningStaggeredAndStopBackOnTopTreesHideInNoel()
    {
        Play.Boot();
        var control = Master.effectBgControl;
        var effects = control.effect;
        control.PlayEffectBG(GAMEMODE.NOEL);
        EngineLoop.Run(0.3f);
        // After 0.3 the first effect has fallen below 700 while the fifth is still at 700, so the
        // effects start one after another.
        Assert.True(effects[0].transform.position.y < 700);
        Assert.Equal(700, effects[4].transform.position.y);
        // In NOEL mode each effect shows the second sprite of gameAsset.effectBg.
        Assert.Equal(Master.gameAsset.effectBg[1], effects[0].GetComponent<Image>().sprite);
        var turned = effects[0].transform.eulerAngles.z;
        EngineLoop.Run(0.5f);
        Assert.NotEqual(turned, effects[0].transform.eulerAngles.z);
        // Waits up to 20 for a frame where the first effect is above 600 again while all the
        // others are below 700.
        Assert.True(EngineLoop.RunUntil(() => effects[0].transform.position.y > 600 && effects.All(e => e.transform.position.y < 700 || e == effects[0]), 20));
        control.StopEffectBG();
        EngineLoop.Run(0.5f);
        // StopEffectBG returns every effect to control.up within 0.5.
        Assert.All(effects, e => Assert.Equal(control.up.position, e.transform.position));

        Master.general.playMode = PLAYMODE.AI;
        var seen = new HashSet<GAMEMODE>();
        // The mode is picked when Gameplay loads, so the scene is reloaded up to 20 times until
        // both NORMAL and NOEL have appeared.
        for (int i = 0; i < 20 && seen.Count < 2; i++)
        {
            Master.loadSceneManager.LoadScene("Gameplay");
            Assert.True(EngineLoop.RunUntil(() => SceneControl.Instance != null && Play.Find("Tree") != null && EngineLoop.ActiveScene == "Gameplay", 3));
            EngineLoop.Run(0.6f);
            var mode = SceneControl.Instance.gameplayMode;
            var tree = Play.Find("Tree");
            // The tree is shown only in NORMAL, with a sprite whose name starts with "tree", and
            // the background effects leave control.up only in NOEL.
            Assert.Equal(mode == GAMEMODE.NORMAL, tree.activeSelf);
            if (mode == GAMEMODE.NORMAL) Assert.StartsWith("tree", tree.GetComponent<Image>().sprite.name);
            Assert.Equal(mode == GAMEMODE.NOEL, effects[0].transform.position != control.up.position);
            seen.Add(mode);
            // Ends the match before the next load.
            SceneControl.Instance.isPlay = false;
        }
        Assert.Equal(2, seen.Count);
    }

    [Fact]
    public void TheNextSheepQueueBreathesJumpsAndMovesUpAfterASpawn()
    {
        Play.Boot();
        Master.general.playMode = PLAYMODE.AI;
        Master.loadSceneManager.LoadScene("Gameplay");
        // The queue is ready once listRandomSheep1 holds three ids.
        Assert.True(EngineLoop.RunUntil(() => SceneControl.Instance != null && SceneControl.Instance.listRandomSheep1.Count == 3, 3));
        var control = SceneControl.Instance;
        var next = SceneControl.sceneView.nextSheepPlayer[0];
        // In the front slot the SheepAni is the third child; in the other slots it is the first.
        SheepAni At(int slot) { return next.GetChild(slot).GetChild(slot == 0 ? 2 : 0).GetComponent<SheepAni>(); }
        // The three queue slots show listRandomSheep1 in order.
        Assert.Equal(control.listRandomSheep1, Enumerable.Range(0, 3).Select(s => At(s).id));
        var front = At(0);
        // The front sheep's y scale drops below 0.97 within one second, then within 10 it shows
        // one of its own jump sprites from sheepDetail.
        Assert.True(EngineLoop.RunUntil(() => front.transform.localScale.y < 0.97f, 1));
        Assert.True(EngineLoop.RunUntil(() => Master.gameAsset.sheepDetail[front.id].listJump.Contains(front.image.sprite), 10));

        // Once listCurrentRandom_1 holds only a 3, the first spawn effect becomes visible within
        // 10, shows the "visibly 0" sprite and hides again within one second, leaving one sheep
        // under the player's spawn points.
        control.listCurrentRandom_1 = new List<int> { 3 };
        var effect = SceneControl.sceneView.spawnEffect[0];
        Assert.True(EngineLoop.RunUntil(() => effect.visibly.activeSelf, 10));
        Assert.Equal("visibly 0", effect.visibly.GetComponent<Image>().sprite.name);
        Assert.True(EngineLoop.RunUntil(() => !effect.visibly.activeSelf, 1));
        Assert.Equal(1, SceneControl.sceneView.posSpawnPlayer1.Sum(p => p.childCount));
        // The old front sheep first joins the fourth slot next to what it already holds; the queue
        // then settles with one child each in the third and fourth slots, the list order is shown
        // again and the old front sheep sits alone in the fourth slot.
        Assert.True(EngineLoop.RunUntil(() => next.GetChild(3).childCount == 2, 1));
        Assert.True(EngineLoop.RunUntil(() => next.GetChild(2).childCount == 1 && next.GetChild(3).childCount == 1, 3));
        Assert.Equal(control.listRandomSheep1, Enumerable.Range(0, 3).Select(s => At(s).id));
        Assert.Same(front, next.GetChild(3).GetChild(0).GetComponent<SheepAni>());
        Assert.Equal(next.GetChild(2).position, At(2).transform.position);
    }

    [Fact]
    public void TweenHelpersMoveScaleShakeAndCountToTheirEnd()
    {
        Play.Boot();
        // The probe starts at x 5, y 6.
        var go = Layouts.Node("probe", null, 5, 6);
        go.AddComponent<Image>();
        // TweenMoveAxis sets the chosen axis to its start value at once (x 5 becomes 0) and
        // reaches the end value when the duration is over, without changing the other axes.
        DOTweenManager.TweenMoveAxis(go, Axis.X, 0, 10, 0.5f);
        Assert.Equal(new Vector3(0, 6, 0), go.transform.position);
        EngineLoop.Run(0.6f);
        Assert.Equal(new Vector3(10, 6, 0), go.transform.position);
        DOTweenManager.TweenMoveAxis(go, Axis.Z, 1, 3, 0.2f);
        EngineLoop.Run(0.3f);
        Assert.Equal(new Vector3(10, 6, 3), go.transform.position);

        foreach (var shake in new[] { ShakeType.ShakeTypePosition, ShakeType.ShakeTypeRotate, ShakeType.ShakeTypeScale })
        {
            var before = (go.transform.localPosition, go.transform.eulerAngles, go.transform.localScale);
            bool done = false;
            // Each shake lasts 0.4: at 0.2 the transform differs from before, and by 0.5 onDone
            // has run and position, rotation and scale are exactly as they were.
            DOTweenManager.TweenShake(go, 0.4f, new Vector3(5, 5, 0), shake, onDone: () => done = true);
            EngineLoop.Run(0.2f);
            Assert.NotEqual(before, (go.transform.localPosition, go.transform.eulerAngles, go.transform.localScale));
            EngineLoop.Run(0.3f);
            Assert.True(done);
            Assert.Equal(before, (go.transform.localPosition, go.transform.eulerAngles, go.transform.localScale));
        }

        // TweenColor applies the start colour at once and reaches the end colour after the
        // duration.
        DOTweenManager.TweenColor(go, Color.black, Color.white, 0.2f);
        Assert.Equal(0, go.GetComponent<Image>().color.r);
        EngineLoop.Run(0.3f);
        Assert.Equal(1, go.GetComponent<Image>().color.r);

        var text = go.AddComponent<TMPro.TextMeshProUGUI>();
        // TweenTextNumb is a coroutine, so it needs a MonoBehaviour to run it; counting from 100
        // to 40 over 0.5, the text at 0.2 lies strictly between 41 and 99 and ends at exactly
        // "40".
        Master.Instance.StartCoroutine(DOTweenManager.TweenTextNumb(text, 100, 40, 0.5f));
        EngineLoop.Run(0.2f);
        Assert.InRange(int.Parse(text.text), 41, 99);
        EngineLoop.Run(0.4f);
        Assert.Equal("40", text.text);

        bool opened = false;
        // Scaling a button with false shrinks it to zero within 0.3.
        DOTweenManager.ScaleButton(go, false);
        EngineLoop.Run(0.3f);
        Assert.Equal(Vector3.zero, go.transform.localScale);
        // ScalePanel with true activates the panel at once and calls back after it reaches scale
        // one; with false it deactivates the panel when done.
        DOTweenManager.ScalePanel(go, true, () => opened = true);
        Assert.True(go.activeSelf);
        EngineLoop.Run(0.4f);
        Assert.True(opened);
        Assert.Equal(Vector3.one, go.transform.localScale);
        DOTweenManager.ScalePanel(go, false);
        EngineLoop.Run(0.4f);
        Assert.False(go.activeSelf);
    }

    [Fact]
    public void MasterAnimatesOnceOrInALoopWaitsAFrameAndLoadsPrefabs()
    {
        Play.Boot();
        var image = Layouts.Node("anim", null).AddComponent<Image>();
        var frames = Enumerable.Range(0, 4).Select(i => Sprite.Create(new Texture2D(1, 1) { name = "f" + i }, new Rect(0, 0, 1, 1), Vector2.zero)).ToList();
        var shown = new List<int>();
        int completed = 0;
        // Four frames over 0.4 give one frame per 0.1: the once-only run reports indexes 0 to 3 in
        // order, completes once and leaves the last frame shown.
        Master.PlayAnimation(image, frames, 0.4f, false, () => completed++, shown.Add);
        EngineLoop.Run(1);
        Assert.Equal(new[] { 0, 1, 2, 3 }, shown);
        Assert.Equal(1, completed);
        Assert.Same(frames[3], image.sprite);

        shown.Clear();
        // In a loop, 1.1 at 0.1 per frame gives about eleven frames, so at least eight, two full
        // passes, are reported.
        var loop = Master.PlayAnimation(image, frames, 0.4f, true, null, shown.Add);
        EngineLoop.Run(1.1f);
        Assert.True(shown.Count >= 8);
        // StopAnimation halts the loop: no frames are reported during the following second.
        Master.StopAnimation(loop);
        var count = shown.Count;
        EngineLoop.Run(1);
        Assert.Equal(count, shown.Count);

        bool waited = false;
        // WaitForFrame does not run its callback straight away; one step of the loop runs it.
        Master.Instance.StartCoroutine(Master.WaitForFrame(() => waited = true));
        Assert.False(waited);
        EngineLoop.Step();
        Assert.True(waited);

        Assert.NotNull(Master.GetGameObjectInPrefabs("Sheep").GetComponent<SheepControl>());
        // An unknown prefab name returns null.
        Assert.Null(Master.GetGameObjectInPrefabs("Dragon"));
    }

    [Fact]
    public void TheBootstrapKeepsItsFirstInstanceAndLoadsItsScene()
    {
        Play.Fresh();
        EngineLoop.RegisterScene("Next", () => new GameObject("next root"));
        var first = new GameObject("bootstrap").AddComponent<PUNPackage.DDOL>();
        first.nameScene = "Next";
        // The first bootstrap loads the scene named in nameScene, here the registered "Next"
        // scene.
        EngineLoop.Run(0.1f);
        Assert.NotNull(Play.Find("next root"));
        var second = new GameObject("bootstrap 2").AddComponent<PUNPackage.DDOL>();
        second.nameScene = "Next";
        EngineLoop.Run(0.1f);
        // The second bootstrap destroys itself and the first stays as DDOL.Instance; the null
        // checks rely on Unity's equality, which reports destroyed objects as null.
        Assert.True(first != null);
        Assert.True(second == null);
        Assert.Same(first, PUNPackage.DDOL.Instance);
    }

    [Fact]
    public void UtilityScriptsScrollListHoverColoursRoomIndexFriendInfoAndActive()
    {
        Play.Fresh();
        var list = new GameObject("list");
        var scroll = list.AddComponent<ScrollRect>();
        // A nonzero velocity lets the test see it zeroed by the press.
        scroll.velocity = new Vector2(0, 30);
        var button = Layouts.Node("item", list.transform);
        var inside = button.AddComponent<ButtonInsideScrollList>();
        var label = button.AddComponent<Text>();
        var hover = button.AddComponent<TextButtonTransition>();
        EngineLoop.Step();
        ((IPointerDownHandler)inside).OnPointerDown(new PointerEventData());
        // Pressing inside the list disables the ScrollRect and zeroes its velocity, and releasing
        // enables it again.
        Assert.False(scroll.enabled);
        Assert.Equal(Vector2.zero, scroll.velocity);
        hover.OnPointerEnter(new PointerEventData());
        // The hover transition turns the label black on enter and white on exit.
        Assert.Equal(Color.black, label.color);
        ((IPointerUpHandler)inside).OnPointerUp(new PointerEventData());
        Assert.True(scroll.enabled);
        hover.OnPointerExit(new PointerEventData());
        Assert.Equal(Color.white, label.color);

        // Without a PlayerRoomIndexing component in the scene, GetRoomIndex returns -1 and logs
        // the missing-component error.
        Assert.Equal(-1, PhotonNetwork.player.GetRoomIndex());
        Assert.True(Play.Logged("Error: Missing PlayerRoomIndexing Component in Scene"));
        new GameObject("indexing").AddComponent<PlayerRoomIndexing>();
        PhotonNetwork.ConnectUsingSettings("1.0");
        // Each network step is given two engine steps before the next call.
        EngineLoop.Step(); EngineLoop.Step();
        PhotonNetwork.CreateRoom("r", new RoomOptions { MaxPlayers = 2 }, TypedLobby.Default);
        EngineLoop.Step(); EngineLoop.Step();
        var bob = PhotonNetwork.RemotePlayerJoins("bob");
        EngineLoop.Step(); EngineLoop.Step();
        // With the indexing component present, the player who created the room gets index 0 and
        // the player who joined after gets 1.
        Assert.Equal(0, PhotonNetwork.player.GetRoomIndex());
        Assert.Equal(1, bob.GetRoomIndex());

        var info = new FriendInfo();
        // The FriendInfo properties are set through reflection rather than by plain assignment.
        void Set(string property, object value) { typeof(FriendInfo).GetProperty(property).SetValue(info, value); }
        Set("UserId", "ann");
        // ToString reports offline without IsOnline, "on master" when online with no room, and
        // "playing" once a room is set.
        Assert.Equal("ann\t is: offline", info.ToString());
        Set("IsOnline", true);
        Assert.Equal("ann\t is: on master", info.ToString());
        Set("Room", "r");
        Assert.Equal("ann\t is: playing", info.ToString());

        Assert.True(button.GetActive());
        list.SetActive(false);
        // GetActive follows the parent: with the list inactive it returns false while the button's
        // own activeSelf stays true.
        Assert.False(button.GetActive());
        Assert.True(button.activeSelf);
    }
}
