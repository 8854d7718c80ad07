/*
 * Checks the game's start paths: a normal boot to the menu, booting with an unreachable database,
 * the typed command interface, the noel cover mode and the connection check. Each test boots from
 * a fresh state through Play.
 */
using System.Threading;
using UnityEngine;
using Xunit;

public class StartTests
{
    [Fact]
    public void BootsToTheMenuBehindTheCloudCoverAndSetsUpTheAds()
    {
        Play.Boot();
        // After boot, the database is loaded, the lobby is connected, the ad ids come from the
        // seed, the noel cover stays hidden, and the left cloud has moved out to x = -1000.
        Assert.True(Master.databaseManager.isDatabaseReadly);
        Assert.True(Master.lobbyNetwork.isConnectedToMaster);
        Assert.Equal("Menu", Master.loadSceneManager.nameCurrentScene);
        Assert.NotNull(MenuController.Instance);
        Assert.Equal(GAMEMODE.NORMAL, Master.databaseManager.gameMode);
        Assert.Equal("banner-ios-test", Master.databaseManager.adsInfor.idBannerI);
        Assert.True(Play.Logged("Ads: interstitial interstitial-android-test loaded"));
        Assert.False(Play.Find("cover noel").activeSelf);
        Assert.Equal(new Vector3(-1000, 0, 0), Play.Find("left cloud").transform.position);

        // A load already done when its coroutine looks again still calls back once.
        int loaded = 0;
        // The first MoveNext starts the load. Running 0.2 seconds finishes it, and draining the
        // coroutine afterwards must still call back exactly once.
        var load = Master.loadSceneManager.LoadSceneIE("Menu", false, () => loaded++);
        Assert.True(load.MoveNext());
        EngineLoop.Run(0.2f);
        while (load.MoveNext()) { }
        Assert.Equal(1, loaded);
    }

    [Fact]
    public void AnUnreachableDatabaseStillBootsToTheMenuWithTheDefaults()
    {
        // An unreachable database logs the failure but still boots, with NORMAL mode and empty ad
        // ids.
        Play.Boot("https://db.example/");
        Assert.True(Play.Logged("pull game detail fail"));
        Assert.Equal(GAMEMODE.NORMAL, Master.databaseManager.gameMode);
        Assert.Equal("", Master.databaseManager.adsInfor.idBannerA);
    }

    [Fact]
    public void TheTypedCommandsReachTheScenesObjects()
    {
        Play.Boot();
        // "type" returns an empty string when it succeeds. "show" describes the named object's
        // fields, and "click" on an object that is not active returns a message starting with "no
        // active object".
        Assert.Equal("", Program.Command("type Room name input Arena 2"));
        Program.Command("click Create room btn");
        Program.Command("wait 0.5");
        Assert.Contains("Room name: \"Arena 2\"", Program.Command("show Room canvas"));
        Program.Command("key P");
        Assert.True(Play.Logged("40"));
        Assert.Equal("play mode AI", Program.Command("mode ai"));
        Program.Command("load Gameplay");
        Program.Command("wait 2");
        Assert.Equal("Gameplay", EngineLoop.ActiveScene);
        Assert.StartsWith("no active object", Program.Command("click Lane btn 9"));
    }

    [Fact]
    public void TheNoelModeCoversTheLoadWithTheNoelCover()
    {
        // A seed whose GameMode is "noel" shows the noel cover while the lobby connects and hides
        // it once the menu is reached. The clouds end where they do in a normal boot.
        Play.Fresh(Play.SeedWith(("General.GameMode", "\"noel\"")));
        Layouts.Start();
        Assert.True(Play.Settle(() => Master.lobbyNetwork != null && Master.lobbyNetwork.isConnectedToMaster && Play.Find("cover noel").activeSelf));
        Assert.Equal(GAMEMODE.NOEL, Master.databaseManager.gameMode);
        Assert.True(Play.Settle(() => EngineLoop.ActiveScene == "Menu" && !Play.Find("cover noel").activeSelf));
        Assert.Equal(new Vector3(-1000, 0, 0), Play.Find("left cloud").transform.position);
    }

    [Fact]
    public void TheConnectionCheckHidesOnlyOnceARequestSucceeds()
    {
        // With a proxy that answers 200, the check panel hides. After a second Boot with the
        // default proxy, it is still shown once real and engine time have passed.
        Play.Boot(proxy: Play.Proxy());
        Assert.True(Play.Settle(() => !Play.Find("check connection").activeSelf));

        Play.Boot();
        Thread.Sleep(500);
        EngineLoop.Run(1);
        Assert.True(Play.Find("check connection").activeSelf);
    }
}
