/*
 * Runs the account layer against the in-process engine loop and database: Facebook sign-in and
 * friend lists, user records under UsersData, game counts and win rate, syncing the friend list, a
 * key-driven score component, ad logging and analytics logging. Every test first calls Play.Boot
 * or Play.Fresh, in some cases with database JSON seeded through Play.SeedWith. It then drives the
 * game code and waits for the asynchronous database work with Play.Settle or EngineLoop.RunUntil
 * before asserting. Stored values are read back through Root and Stored, and log output is checked
 * in EngineLoop.Log. Graph and SignIn set up a signed-in user without a real login round trip.
 */
using System.Collections.Generic;
using System.Linq;
using Facebook.Unity;
using Firebase;
using Firebase.Database;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class AccountTests
{
    static DatabaseReference Root { get { return FirebaseDatabase.DefaultInstance.RootReference; } }
    /// <summary>
    /// Blocks on the read and returns the raw stored value: numbers come back as long (hence the 0L
    /// and 3L comparisons), a nested record as Dictionary&lt;string, object&gt;, and null where
    /// nothing is stored.
    /// </summary>
    static object Stored(string path) { return Root.Child(path).GetValueAsync().Result.Value; }

    /// <summary>
    /// Registers "me" with friends f1 and f2 as the signed-in graph user; "ghost" and "nobody" are
    /// left unregistered so that the tests can make graph lookups fail on purpose.
    /// </summary>
    static void Graph()
    {
        FB.SetGraph("me",
            new GraphUser { id = "me", name = "Me", friends = { "f1", "f2" } },
            new GraphUser { id = "f1", name = "Fay" },
            new GraphUser { id = "f2", name = "Gus" });
    }

    /// <summary>
    /// Marks the player as a Facebook user with the given id directly, without calling
    /// FacebookLogin, so the database calls that follow act for that id.
    /// </summary>
    static void SignIn(string id)
    {
        Master.general.loginMode = LOGINMODE.FACEBOOK;
        Master.fbManager.idUser = id;
    }

    [Fact]
    public void SignInFillsTheUserAndFollowsEachFriendsRegion()
    {
        Play.Boot(Play.SeedWith(("UsersData", "{\"f1\": {\"numbCurrentServer\": 3, \"totalGame\": 1, \"gameWinIn20\": 1}}")));
        // Hiding the game pauses it: timeScale drops to 0 and a pause line is logged, and showing
        // it again restores timeScale to 1.
        FB.ShowGame(false);
        Assert.Equal(0, Time.timeScale);
        Assert.True(Play.Logged("game is pause"));
        FB.ShowGame(true);
        Assert.Equal(1, Time.timeScale);

        var fb = Master.fbManager;
        // With no graph registered yet, the login fails: the mode is GUEST and the log gets a line
        // starting "Login failed".
        fb.FacebookLogin(null, null, null);
        Assert.Equal(LOGINMODE.GUEST, Master.general.loginMode);
        Assert.True(Play.LoggedStart("Login failed"));

        Graph();
        int done = 0;
        // The cancelled login leaves the mode at GUEST and calls none of the three callbacks (done
        // stays 0); the next login calls each one once, so done reaches 3.
        FB.CancelNextLogin();
        fb.FacebookLogin(() => done++, () => done++, () => done++);
        Assert.Equal((LOGINMODE.GUEST, 0), (Master.general.loginMode, done));
        fb.FacebookLogin(() => done++, () => done++, () => done++);
        Assert.Equal(3, done);
        Assert.Equal(LOGINMODE.FACEBOOK, Master.general.loginMode);
        Assert.Equal(("me", "Me"), (fb.idUser, fb.userName));
        Assert.Equal(128, fb.avatar.texture.width);
        Assert.Equal(new[] { "Fay", "Gus" }, fb.listFriend.Select(f => f.name));
        Assert.All(fb.listFriend, f => Assert.NotNull(f.avatar));
        // Waits for f1's region (seeded as 3) to be pulled. The Equal right after the Wait on the
        // write then expects the new value 1 to be in the friend entry already, without another
        // Settle.
        Assert.True(Play.Settle(() => fb.listFriend[0].numbCurrentServer == 3));
        Root.Child("UsersData/f1/numbCurrentServer").SetValueAsync(1).Wait();
        Assert.Equal(1, fb.listFriend[0].numbCurrentServer);

        Master.databaseManager.userData.listIdFriend = new List<string> { "f2", "nobody" };
        // PullFriendData rebuilds databaseManager.listFriend from listIdFriend in order; "nobody"
        // is not in the graph, so its entry keeps a null name and a null avatar.
        fb.PullFriendData();
        Assert.Equal(new[] { "Gus", null }, Master.databaseManager.listFriend.Select(f => f.name));
        Assert.Null(Master.databaseManager.listFriend[1].avatar);

        string name = null;
        Sprite avatar = null;
        fb.PullUserProfile("f1", n => name = n, a => avatar = a);
        Assert.Equal("Fay", name);
        Assert.NotNull(avatar);
        // For an unknown id neither callback runs: name stays "Fay" and avatar stays set even
        // though that callback would null it. The failure shows up only as a log line starting
        // "(#803)".
        fb.PullUserProfile("ghost", n => name = n, a => avatar = null);
        Assert.Equal("Fay", name);
        Assert.NotNull(avatar);
        Assert.True(Play.LoggedStart("(#803)"));
    }

    [Fact]
    public void ASignedInPlayerSeesBothProfilesInAMatchAndTheDefaultsWhereTheGraphFails()
    {
        // f1 is in the graph, so its name and avatar are shown; "ghost" fails, so the view falls
        // back to "Player" and Master.general.defaultAvatar.
        foreach (var (opponent, shown) in new[] { ("f1", "Fay"), ("ghost", "Player") })
        {
            Play.Boot();
            Graph();
            Master.fbManager.FacebookLogin(null, null, null);
            Master.general.currentIdHost = opponent;
            Master.general.playMode = PLAYMODE.PLAYWITHFRIEND;
            Master.loadSceneManager.LoadScene("Gameplay");
            // The scene loads asynchronously, so the loop runs until the view exists and has
            // picked up the opponent id, with 3 as the RunUntil limit.
            Assert.True(EngineLoop.RunUntil(() => Gameplay.SceneControl.sceneView != null && Gameplay.SceneControl.sceneView.idCompetitor == opponent, 3));
            var view = Gameplay.SceneControl.sceneView;
            Assert.Equal("Me", view.namePlayer[0].text);
            Assert.Same(Master.fbManager.avatar, view.avatarPlayer[0].sprite);
            Assert.Equal(shown, view.namePlayer[1].text);
            Assert.Equal(opponent == "f1", view.avatarPlayer[1].sprite != Master.general.defaultAvatar);
            Assert.True(Play.Logged("Analytics: Start FbMode"));
        }
    }

    [Fact]
    public void SetupAddsANewUserAndPullsAnExistingOne()
    {
        Play.Boot(Play.SeedWith(("UsersData", "{\"old\": {\"numbCurrentServer\": 2, \"totalGame\": 7, \"gameWinIn20\": 4}}")));
        var db = Master.databaseManager;
        // Booting fills the random-opponent list; the test waits until it holds five ids before
        // going on.
        Assert.True(Play.Settle(() => db.listIDRandom.Count == 5));

        SignIn("new");
        bool done = false;
        db.SetupDataUser("new", () => done = true);
        Assert.True(Play.Settle(() => done));
        // A new id gets a record with totalGame, gameWinIn20 and numbCurrentServer all written as
        // 0.
        Assert.True(Play.Settle(() => Equals(Stored("UsersData/new/totalGame"), 0L)));
        Assert.Equal(0L, Stored("UsersData/new/gameWinIn20"));
        Assert.Equal(0L, Stored("UsersData/new/numbCurrentServer"));

        SignIn("100003");
        Root.Child("UsersData/100003").SetRawJsonValueAsync("{\"numbCurrentServer\": 2, \"totalGame\": 7, \"gameWinIn20\": 4}").Wait();
        db.userData.listIdFriend = new List<string> { "100002" };
        done = false;
        // For an existing record the totals (7, 4) are pulled into userData while
        // numbCurrentServer is rewritten from 2 to 0. The expected three random ids no longer hold
        // 100003 (the signed-in user) or 100002 (a friend), while all five names remain.
        db.SetupDataUser("100003", () => done = true);
        Assert.True(Play.Settle(() => done));
        Assert.Equal((7, 4), (db.userData.totalGame, db.userData.gameWinIn20));
        Assert.True(Play.Settle(() => Equals(Stored("UsersData/100003/numbCurrentServer"), 0L)));
        Assert.Equal(new[] { "100001", "100004", "100005" }, db.listIDRandom);
        Assert.Equal(5, db.listNameRandom.Count);
        db.RandomUser();
        Assert.Contains(db.iDRandom, db.listIDRandom);
        Assert.Contains(db.nameRandom, db.listNameRandom);

        Dictionary<string, string> detail = null;
        // The four queries are asynchronous and are awaited together below. PullGameDetail gives
        // string values ("7", "4"), and ListUserInDatabase gives keys in no fixed order, hence the
        // sort.
        db.PullGameDetail("old", d => detail = d);
        bool? known = null, unknown = null;
        db.CheckIdUserInFirebase("old", b => known = b);
        db.CheckIdUserInFirebase("nobody", b => unknown = b);
        List<string> users = null;
        db.ListUserInDatabase(l => users = l);
        Assert.True(Play.Settle(() => detail != null && known != null && unknown != null && users != null));
        Assert.Equal(("7", "4"), (detail["totalGame"], detail["gameWinIn20"]));
        Assert.True(known);
        Assert.False(unknown);
        Assert.Equal(new[] { "100003", "new", "old" }, users.OrderBy(u => u));

        Master.databaseManager.SynceRegion(false);
        Master.fbManager.listFriend.Add(new FriendData { id = "old" });
        // After the friend "old" is added locally, the region sync for that id copies its stored
        // numbCurrentServer (2) into the friend entry.
        Master.databaseManager.SynceRegion(true, "old");
        Assert.True(Play.Settle(() => Master.fbManager.listFriend[0].numbCurrentServer == 2));
    }

    [Fact]
    public void GamesCountWinsOverTheLastTwentyAndLeaveAGuestUntouched()
    {
        Play.Boot();
        var db = Master.databaseManager;
        SignIn("p");
        (int total, int wins) Result(int total, int wins, bool isWin)
        {
            Root.Child("UsersData/p").SetRawJsonValueAsync("{\"totalGame\": " + total + ", \"gameWinIn20\": " + wins + "}").Wait();
            db.userData.totalGame = total;
            db.userData.gameWinIn20 = wins;
            db.ChangeGameNumber(false, isWin);
            Assert.True(Play.Settle(() => Equals(Stored("UsersData/p/totalGame"), (long)total + 1)));
            EngineLoop.Run(0.1f);
            System.Threading.Thread.Sleep(50);
            return (total + 1, (int)(long)Stored("UsersData/p/gameWinIn20"));
        }
        // Under 20 games a win adds one (3→4); wins stop at 20 (30 games, 20 wins stays 20); past
        // 20 games a loss drops one (21 games: 10→9), but not at exactly 20 games, and never below
        // 0.
        Assert.Equal((4, 4), Result(3, 3, true));
        Assert.Equal((31, 20), Result(30, 20, true));
        Assert.Equal((22, 9), Result(21, 10, false));
        Assert.Equal((21, 10), Result(20, 10, false));
        Assert.Equal((31, 0), Result(30, 0, false));

        db.userData.totalGame = 30; db.userData.gameWinIn20 = 13;
        // The win rate's base is at most 20 games: 30 games with 13 wins gives 13/20 = 65, 4 games
        // with 3 wins gives 3/4 = 75, and 0 games gives 0 rather than a division by zero.
        Assert.Equal(65f, db.WinRate);
        db.userData.totalGame = 4; db.userData.gameWinIn20 = 3;
        Assert.Equal(75f, db.WinRate);
        db.userData.totalGame = 0; db.userData.gameWinIn20 = 0;
        Assert.Equal(0f, db.WinRate);

        // As a guest nothing reaches the database: totalGame stays at the 31 left by the last
        // Result, no numbCurrentServer is written and the user listing never calls back.
        Master.general.loginMode = LOGINMODE.GUEST;
        db.ChangeGameNumber(false, true);
        db.SynceRegion(false);
        bool listed = false;
        db.ListUserInDatabase(_ => listed = true);
        EngineLoop.Run(0.2f);
        System.Threading.Thread.Sleep(100);
        Assert.Equal(31L, Stored("UsersData/p/totalGame"));
        Assert.Null(Stored("UsersData/p/numbCurrentServer"));
        Assert.False(listed);

        SignIn("p");
        // In a row, with the totalGame listener pulling the stored record back after each result.
        Root.Child("UsersData/p").SetRawJsonValueAsync("{\"totalGame\": 26, \"gameWinIn20\": 20}").Wait();
        bool ready = false;
        db.SetupDataUser("p", () => ready = true);
        Assert.True(Play.Settle(() => ready && db.userData.totalGame == 26 && db.userData.gameWinIn20 == 20));
        // Starting from 26 games and 20 wins: a loss gives 27/19, another gives 28/18 and a win
        // gives 29/19. Memory and the stored record must agree after each game.
        foreach (var (isWin, total, wins) in new[] { (false, 27, 19), (false, 28, 18), (true, 29, 19) })
        {
            db.ChangeGameNumber(false, isWin);
            Assert.True(Play.Settle(() => db.userData.totalGame == total));
            System.Threading.Thread.Sleep(50);
            Assert.Equal((total, wins), (db.userData.totalGame, db.userData.gameWinIn20));
            Assert.Equal(((long)total, (long)wins), ((long)Stored("UsersData/p/totalGame"), (long)Stored("UsersData/p/gameWinIn20")));
        }
    }

    [Fact]
    public void FriendsAreAddedRemovedAndSyncedBothWays()
    {
        Play.Boot();
        var db = Master.databaseManager;
        SignIn("me");
        bool done = false;
        db.SetupDataUser("me", () => done = true);
        Assert.True(Play.Settle(() => done));
        var added = new List<string>();
        var removed = new List<string>();
        // These callbacks run off the test thread, so both lists are locked on write and on read.
        db.onAddFriend = id => { lock (added) added.Add(id); };
        db.onRemoveFriend = id => { lock (removed) removed.Add(id); };

        db.AddFriendInDataBase("f1");
        db.AddFriendInDataBase("f2");
        Assert.True(Play.Settle(() => { lock (added) return added.Count == 2; }));
        db.RemoveFriendInDataBase("f1");
        Assert.True(Play.Settle(() => { lock (removed) return removed.SequenceEqual(new[] { "f1" }); }));
        // A friend is stored under listIdFriend/<id> with the id as its value, so removing f1
        // leaves only f2.
        Assert.Equal("f2", Stored("UsersData/me/listIdFriend/f2"));

        // Pulling (true) replaces userData.listIdFriend with the stored list; the callback clears
        // done so that Settle can tell when it has run.
        db.SynceFriendList(true, () => done = false);
        Assert.True(Play.Settle(() => !done));
        Assert.Equal(new[] { "f2" }, db.userData.listIdFriend);

        // A pushed list is stored by id, as added friends are, so a removal takes it away.
        db.userData.listIdFriend = new List<string> { "f2", "f3" };
        db.SynceFriendList(false, () => done = true);
        Assert.True(Play.Settle(() => done));
        Assert.Equal("f3", Stored("UsersData/me/listIdFriend/f3"));
        db.RemoveFriendInDataBase("f3");
        Assert.True(Play.Settle(() => { lock (removed) return removed.Count == 2; }));
        db.SynceFriendList(true, () => done = false);
        Assert.True(Play.Settle(() => !done));
        Assert.Equal(new[] { "f2" }, db.userData.listIdFriend);
    }

    [Fact]
    public void TheScoreComponentWritesUsersAndScoresAndPrintsWhatIsStored()
    {
        // Only a fresh engine is started, with no boot, so the handler works straight on the
        // database. Space writes users/<name>, S writes a score under a generated key and mirrors
        // it in user-scores/<uid>/<key>, and G logs the stored user fields.
        Play.Fresh();
        var handler = new GameObject("UI handler").AddComponent<UIHandler>();
        handler.level = 3;
        handler.age = "12";
        handler._name = "ann";
        handler.userID = "u7";
        handler.score = 450;
        EngineLoop.Step();
        EngineLoop.PressKey(KeyCode.Space);
        EngineLoop.PressKey(KeyCode.S);
        Play.Settle(() => Stored("users/ann") != null && Stored("scores") != null);
        Assert.Equal(3L, Stored("users/ann/level"));
        Assert.Equal("12", Stored("users/ann/age"));
        var score = (Dictionary<string, object>)Stored("scores");
        var key = Assert.Single(score.Keys);
        Assert.Equal(450L, Stored("scores/" + key + "/score"));
        Assert.Equal("u7", Stored("user-scores/u7/" + key + "/uid"));
        EngineLoop.PressKey(KeyCode.G);
        Assert.True(Play.Settle(() => Play.Logged("age: 12\nlevel: 3")));

        // With no name, Space writes nothing rather than over every user.
        handler._name = "";
        // The Step after the key press gives an empty-name write a chance to happen before the
        // check that ann's record is unchanged.
        EngineLoop.PressKey(KeyCode.Space);
        EngineLoop.Step();
        Assert.Equal("12", Stored("users/ann/age"));
    }

    [Fact]
    public void AdsBannerInMenuPanelsAndResultsNoneInAMatchInterstitialsReload()
    {
        Play.Boot();
        Assert.True(Play.Logged("Ads: initialize YOUR_ADMOB_APP_ID"));
        Master.notiGlobalManager.DisplayNotiGlobalPanel("hello");
        // Showing the global notice panel brings up the menu cover and loads the banner.
        Assert.True(MenuController.Instance.panelCover.activeSelf);
        Assert.True(Play.Logged("Ads: banner banner-android-test loaded"));
        EngineLoop.Log.Clear();
        Master.googleAdmobView.ShowInterstitial();
        // Showing an interstitial logs, in order: shown, destroyed, a new request and loaded, so a
        // fresh one is ready for the next call.
        Assert.Equal(new[] { "Ads: interstitial interstitial-android-test shown", "Ads: interstitial interstitial-android-test destroyed", "Ads: interstitial interstitial-android-test", "Ads: interstitial interstitial-android-test loaded" }, EngineLoop.Log);

        Master.googleAdmobView.DisableInterstitial();
        EngineLoop.Log.Clear();
        // Once interstitials are disabled, nothing is shown, but another one is still loaded.
        Master.googleAdmobView.ShowInterstitial();
        Assert.DoesNotContain("Ads: interstitial interstitial-android-test shown", EngineLoop.Log);
        Assert.Contains("Ads: interstitial interstitial-android-test loaded", EngineLoop.Log);

        Master.general.playMode = PLAYMODE.AI;
        Master.loadSceneManager.LoadScene("Gameplay");
        // Entering a match destroys the banner, and showing the result panel loads it again.
        Assert.True(EngineLoop.RunUntil(() => Gameplay.SceneControl.menuGameplayManager != null && Play.Logged("Ads: banner banner-android-test destroyed"), 3));
        EngineLoop.Log.Clear();
        Gameplay.SceneControl.menuGameplayManager.DisplayResultPanel(false);
        Assert.Contains("Ads: banner banner-android-test loaded", EngineLoop.Log);
    }

    [Fact]
    public void AnalyticsRecordsEachModesStartEndAndLeave()
    {
        foreach (var (mode, name) in new[] { (PLAYMODE.AI, "RandomModeWithAI"), (PLAYMODE.PLAYWITHRANDOM, "RandomModeWithPlayer"), (PLAYMODE.PLAYWITHFRIEND, "FbMode") })
        {
            Play.Boot();
            Assert.True(Play.Logged("Analytics: initialize"));
            Master.general.playMode = mode;
            Master.loadSceneManager.LoadScene("Gameplay");
            Assert.True(EngineLoop.RunUntil(() => Play.Logged("Analytics: Start " + name), 3));
            var menu = Gameplay.SceneControl.menuGameplayManager;
            // A win logs Complete with 1; a loss and leaving through the end-game button each log
            // Complete with 0. The log is locked because Debug writes to it under the same lock.
            menu.DisplayResultPanel(true);
            menu.DisplayResultPanel(false);
            menu.OnClickEndGameBtn();
            lock (EngineLoop.Log)
                Assert.Equal(new[] { "Analytics: Complete " + name + " 1", "Analytics: Complete " + name + " 0", "Analytics: Complete " + name + " 0" }, EngineLoop.Log.Where(l => l.StartsWith("Analytics: Complete")));
        }
    }
}
