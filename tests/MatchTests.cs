/*
 * Plays matches against the computer and checks the match rules: the draw bag, lane blocking,
 * chain pushing, health and the end of a game, emoji replies, damage at the base, the computer's
 * level and lane choice, and the rematch and exit buttons. Match boots, sets AI mode through
 * Program.Command, seeds Unity's Random and loads Gameplay, and returns SceneControl.Instance once
 * the player's next-sheep list holds three ids. Spawn places the sheep prefab under one side's
 * spawn point for a lane at a given anchored y, then sets it up for that side and lane. Tests that
 * place sheep by hand in the lane-blocking, chain and lane-choice checks first set isPlay false.
 */
using System.Collections.Generic;
using System.Linq;
using Gameplay;
using UnityEngine;
using Xunit;

public class MatchTests
{
    /// <summary>Boots, then starts a match against the computer as the menu's buttons would.</summary>
    static SceneControl Match(int seed = 3)
    {
        Play.Boot();
        Program.Command("mode AI");
        // Seeding fixes Unity's Random sequence for a given seed; the rematch test changes the
        // seed for its second match.
        UnityEngine.Random.InitState(seed);
        Master.loadSceneManager.LoadScene("Gameplay");
        Assert.True(EngineLoop.RunUntil(() => SceneControl.Instance != null && SceneControl.Instance.listRandomSheep1.Count == 3, 10));
        return SceneControl.Instance;
    }

    static SheepControl Spawn(int id, bool isPlayer1, int lane, float y)
    {
        var view = SceneControl.sceneView;
        // The sheep is parented to the chosen side's spawn point for the lane, so its anchored y
        // is relative to that point, and it is positioned before SetupSheep runs.
        var sheep = Object.Instantiate(SceneControl.Instance.sheepPerfab, (isPlayer1 ? view.posSpawnPlayer1 : view.posSpawnPlayer2)[lane]);
        sheep.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, y);
        var control = sheep.GetComponent<SheepControl>();
        control.SetupSheep(id, isPlayer1, lane);
        return control;
    }

    [Fact]
    public void AMatchAgainstTheComputerEndsInTheResult()
    {
        var control = Match();
        var hearts = new[] { Play.Find("Player 1"), Play.Find("Player 2") }.Select(b => Master.GetChildByName(b, "heart").GetComponent<UnityEngine.UI.Image>()).ToArray();
        // Lanes can be chosen once the cool down with its clock reading "3" has been shown.
        Assert.True(EngineLoop.RunUntil(() => control.ableSelectLane, 10));
        Assert.True(Play.Find("cool down").activeInHierarchy);
        Assert.Equal("3", Play.Find("clock").GetComponent<UnityEngine.UI.Text>().text);
        int lane = 0, spawned1 = 0, spawned2 = 0;
        var result = Play.Find("Result Panel");
        // Clicks lanes 1 to 4 in turn with one second between clicks, for at most 200 rounds or
        // until the result panel shows, keeping the highest number of sheep seen on each side.
        for (int round = 0; round < 200 && !result.activeSelf; round++)
        {
            Play.Click("Lane btn " + (lane++ % 4 + 1));
            EngineLoop.Run(1);
            spawned1 = System.Math.Max(spawned1, SceneControl.sceneView.posSpawnPlayer1.Sum(p => p.childCount));
            spawned2 = System.Math.Max(spawned2, SceneControl.sceneView.posSpawnPlayer2.Sum(p => p.childCount));
        }
        Assert.True(result.activeSelf);
        Assert.True(spawned1 > 0 && spawned2 > 0);
        Assert.False(control.isPlay);
        // The winner is the side with health left: the loser's health is exactly 0, Win or Lose is
        // shown to match, and the analytics line ends in 1 for a win and 0 for a loss.
        bool won = control.CurrentHp1 > 0;
        Assert.Equal(0, won ? control.CurrentHp2 : control.CurrentHp1);
        Assert.Equal(won, Play.Find("Win").activeSelf);
        Assert.Equal(!won, Play.Find("Lose").activeSelf);
        Assert.True(Play.Logged("Analytics: Complete RandomModeWithAI " + (won ? 1 : 0)));
        EngineLoop.Run(1.5f);
        // After 1.5 each heart's fill is health divided by 100, e.g. 60 health gives 0.6, and the
        // computer's hp text shows its health.
        Assert.Equal(control.CurrentHp1 / 100f, hearts[0].fillAmount, 3);
        Assert.Equal(control.CurrentHp2 / 100f, hearts[1].fillAmount, 3);
        Assert.Equal(control.CurrentHp2.ToString(), Master.GetChildByName(Play.Find("Player 2"), "hp text").GetComponent<TMPro.TextMeshProUGUI>().text);
        // After the end every sheep on the first lane has speed 0, and the computer's name is one
        // of five fixed names.
        Assert.All(SceneControl.Instance.ListSheepOfBothOnLane(0), s => Assert.Equal(0, s.GetComponent<SheepControl>().speed));
        Assert.Contains(Master.GetChildByName(Play.Find("Player 2"), "name").GetComponent<UnityEngine.UI.Text>().text, new[] { "Mai", "Tuan", "Linh", "Khoa", "Hana" });

        Assert.True(SceneControl.sceneView.posSpawnPlayer1.Sum(p => p.childCount) + SceneControl.sceneView.posSpawnPlayer2.Sum(p => p.childCount) > 0);
        Play.Click("Home Btn");
        Assert.True(EngineLoop.RunUntil(() => EngineLoop.ActiveScene == "Menu", 3));
        // Returning home must not have written any log line starting with "Error".
        Assert.False(Play.LoggedStart("Error"));
    }

    [Fact]
    public void TheDrawBagGivesEachTypeItsPoolCountEveryElevenDraws()
    {
        var control = Match();
        // The bag holds eleven sheep: four of type 0, four of type 1, two of type 2 and one of
        // type 3.
        var pool = new[] { 0, 0, 0, 0, 1, 1, 1, 1, 2, 2, 3 };
        Assert.Equal(pool, control.listSheepInRound_2.OrderBy(x => x));
        // With listCurrentRandom_2 emptied, every run of eleven draws returns exactly that pool
        // again, three bags in a row.
        control.listCurrentRandom_2.Clear();
        for (int bag = 0; bag < 3; bag++)
            Assert.Equal(pool, Enumerable.Range(0, 11).Select(_ => control.RandomListSheep(false)).OrderBy(x => x));
    }

    [Fact]
    public void ALaneIsBlockedWhileASheepIsNearItsSpawn()
    {
        var control = Match();
        control.isPlay = false;
        Assert.True(control.CheckAbleInLane(true, 1));
        var own = Spawn(0, true, 1, 150);
        // The player's sheep at y 150 blocks the player's own lane 1 but not the computer's lane
        // 1; moved to 170 it no longer blocks the player.
        Assert.False(control.CheckAbleInLane(true, 1));
        Assert.True(control.CheckAbleInLane(false, 1));
        own.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, 170);
        Assert.True(control.CheckAbleInLane(true, 1));
        own.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, 650);
        // At y 650 the same sheep blocks the computer's lane 1 but not its lane 2.
        Assert.False(control.CheckAbleInLane(false, 1));
        Assert.True(control.CheckAbleInLane(false, 2));
    }

    [Fact]
    public void ChainsPushByTheirTotalStrength()
    {
        var control = Match();
        control.isPlay = false;
        var lead = Spawn(2, true, 3, 360);
        var enemy = Spawn(1, false, 3, -400);
        EngineLoop.Step();
        // After one step, lone lead sheep are FIRST and move at low speed toward each other: the
        // player's at +lowSpeed, the enemy's at -lowSpeed, with the strength label shown.
        Assert.Equal(STATESHEEP.FIRST, lead.state);
        Assert.Equal(lead.lowSpeed, lead.speed);
        Assert.Equal(-enemy.lowSpeed, enemy.speed);
        Assert.True(Master.GetChildByName(lead.gameObject, "strength").activeSelf);

        var follower = Spawn(0, true, 3, 250);
        Assert.True(EngineLoop.RunUntil(() => follower.state == STATESHEEP.NOTFIRST, 2));
        // A player sheep placed behind the lead joins as NOTFIRST, becomes the lead's behindHero,
        // and strength 1 reads 110.
        Assert.Same(follower, lead.behindHero);
        Assert.Equal("110", Master.GetChildByName(lead.gameObject, "strength 1").GetComponent<UnityEngine.UI.Text>().text);

        var enemyFollower = Spawn(2, false, 3, -250);
        Assert.True(EngineLoop.RunUntil(() => enemyFollower.state == STATESHEEP.NOTFIRST, 2));
        // Once the enemy chain also has two sheep, strength 2 reads 140 against 110, and both
        // chains move the enemy's way: the player's sheep at -lowSpeed, the enemy's at +lowSpeed.
        Assert.Equal("140", Master.GetChildByName(lead.gameObject, "strength 2").GetComponent<UnityEngine.UI.Text>().text);
        Assert.All(new[] { lead, follower }, s => Assert.Equal(-s.lowSpeed, s.speed));
        Assert.All(new[] { enemy, enemyFollower }, s => Assert.Equal(s.lowSpeed, s.speed));
    }

    [Fact]
    public void HealthClampsAtZeroCallsBackOnHitsAndTheEndIsReportedOnce()
    {
        var control = Match();
        int hits = 0, ends = 0;
        control.OnChangeHp[1] += () => hits++;
        control.OnEndGame += _ => ends++;
        // Dropping to 60 counts one hit and rising to 80 counts none, so hits follow decreases
        // only.
        control.CurrentHp2 = 60;
        control.CurrentHp2 = 80;
        Assert.Equal(1, hits);
        control.OnChangeHealth();
        Assert.Equal(0, ends);
        // A negative value is clamped to 0 and still counts as a hit.
        control.CurrentHp2 = -20;
        Assert.Equal(0, control.CurrentHp2);
        Assert.Equal(2, hits);
        // OnChangeHealth reports the end once at zero health, however often it is called, and
        // opens the result panel; at 80 it reports nothing.
        control.OnChangeHealth();
        control.OnChangeHealth();
        Assert.Equal(1, ends);
        Assert.True(Play.Find("Result Panel").activeSelf);
    }

    [Fact]
    public void TheEmojiButtonShowsThePlayersEmojiAndTheComputerAnswersHits()
    {
        var control = Match();
        var boxes = new[] { "Player 1", "Player 2" }.Select(b => Master.GetChildByName(Play.Find(b), "chat box")).ToArray();
        // The emoji button shows only the player's chat box, which hides again within 1.6.
        Play.Click("Emoji btn");
        Assert.True(boxes[0].activeSelf);
        Assert.False(boxes[1].activeSelf);
        EngineLoop.Run(1.6f);
        Assert.False(boxes[0].activeSelf);
        // The player's health is lowered one point at a time, at most 30 times, until the
        // computer's chat box appears.
        for (int i = 0; i < 30 && !boxes[1].activeSelf; i++) control.CurrentHp1 -= 1;
        Assert.True(boxes[1].activeSelf);
    }

    [Fact]
    public void AnEnemySheepAtTheBaseCostsItsDamageAndIsRemovedAtTheEdge()
    {
        var control = Match();
        // A type 3 enemy sheep placed near the player's base on the first lane takes 40 health,
        // leaving 60 and showing "40" as the loss.
        var enemy = Spawn(3, false, 0, -820);
        Assert.True(EngineLoop.RunUntil(() => control.CurrentHp1 < 100, 2));
        Assert.Equal(60, control.CurrentHp1);
        Assert.Equal("40", Master.GetChildByName(Play.Find("Player 1"), "loss hp text").GetComponent<TMPro.TextMeshProUGUI>().text);
        // The sheep is destroyed within 2 and health stays at 60, so the damage is taken once.
        Assert.True(EngineLoop.RunUntil(() => enemy == null, 2));
        Assert.Equal(60, control.CurrentHp1);
    }

    [Fact]
    public void TheComputersLevelFollowsThePlayersRecord()
    {
        Match();
        var ai = AIControl.Instance;
        var user = Master.databaseManager.userData;
        // Sets the player's total games and wins in 20, then collects the levels seen over 300
        // draws of RandomLevelAI.
        HashSet<LEVELAI> Levels(int total, int wins)
        {
            user.totalGame = total;
            user.gameWinIn20 = wins;
            var seen = new HashSet<LEVELAI>();
            for (int i = 0; i < 300; i++) { ai.RandomLevelAI(); seen.Add(ai.levelAI); }
            return seen;
        }
        // From the cases: 4 games give LV1 to LV2; 8 games give LV1 to LV3 at 4 wins and LV1 to
        // LV2 at 3; 15 games give LV2 to LV5 at 8 wins and LV2 to LV3 at 7; 30 games give LV3 to
        // LV5 at 14 wins, LV2 to LV5 at 10 and LV2 to LV3 at 9.
        Assert.Equal(new[] { LEVELAI.LV1, LEVELAI.LV2 }, Levels(4, 4).OrderBy(l => l));
        Assert.Equal(new[] { LEVELAI.LV1, LEVELAI.LV2, LEVELAI.LV3 }, Levels(8, 4).OrderBy(l => l));
        Assert.Equal(new[] { LEVELAI.LV1, LEVELAI.LV2 }, Levels(8, 3).OrderBy(l => l));
        Assert.Equal(new[] { LEVELAI.LV2, LEVELAI.LV3, LEVELAI.LV4, LEVELAI.LV5 }, Levels(15, 8).OrderBy(l => l));
        Assert.Equal(new[] { LEVELAI.LV2, LEVELAI.LV3 }, Levels(15, 7).OrderBy(l => l));
        Assert.Equal(new[] { LEVELAI.LV3, LEVELAI.LV4, LEVELAI.LV5 }, Levels(30, 14).OrderBy(l => l));
        Assert.Equal(new[] { LEVELAI.LV2, LEVELAI.LV3, LEVELAI.LV4, LEVELAI.LV5 }, Levels(30, 10).OrderBy(l => l));
        Assert.Equal(new[] { LEVELAI.LV2, LEVELAI.LV3 }, Levels(30, 9).OrderBy(l => l));
    }

    [Fact]
    public void EachLevelPicksItsLane()
    {
        var control = Match();
        control.isPlay = false;
        var ai = AIControl.Instance;
        // laneChoosing holds the player's lane in its first slot and the computer's in its second.
        var lanes = control.laneChoosing;

        // LV1 mostly mirrors the player's lane where the computer is not stronger.
        lanes[0] = 1;
        control.listRandomSheep1[0] = 2;
        int mirrored = 0;
        // The computer's next sheep is reset to type 0 before every choice; 130 to 170 mirrors in
        // 200 means 65 to 85 percent.
        for (int i = 0; i < 200; i++) { control.listRandomSheep2[0] = 0; ai.SendNextSheepChoice(LEVELAI.LV1); if (lanes[1] == 1) mirrored++; }
        Assert.InRange(mirrored, 130, 170);

        // LV2 never picks a lane where its own sheep still stands near the spawn.
        var blockers = Enumerable.Range(0, 3).Select(l => Spawn(0, false, l, -50)).ToArray();
        for (int i = 0; i < 50; i++) { ai.SendNextSheepChoice(LEVELAI.LV2); Assert.Equal(3, lanes[1]); }

        // LV3 keeps its lane while it is open, and leaves it once it is blocked.
        ai.turn = 1;
        ai.SendNextSheepChoice(LEVELAI.LV3);
        Assert.Equal(3, lanes[1]);
        // Blocking lane 3 and freeing lane 2 moves the LV3 choice from 3 to 2.
        var blocker = Spawn(0, false, 3, -50);
        Object.Destroy(blockers[2].gameObject);
        EngineLoop.Step();
        ai.SendNextSheepChoice(LEVELAI.LV3);
        Assert.Equal(2, lanes[1]);

        // LV5, while it leads on health, plays as LV4: it leaves a lane where it would be weaker
        // for the open lane where the player is weakest.
        Object.Destroy(blocker.gameObject);
        Object.Destroy(blockers[0].gameObject);
        EngineLoop.Step();
        lanes[1] = 3;
        var human = Spawn(2, true, 3, 0);
        control.listRandomSheep1[1] = 2;
        // The player's health is set to 50 so that the computer leads.
        control.CurrentHp1 = 50;
        ai.SendNextSheepChoice(LEVELAI.LV5);
        Assert.Equal(0, lanes[1]);

        // LV5, when not leading, passes over the lane where the player would do the most damage
        // while its own sheep still stands near the spawn there, and keeps its open lane.
        Object.Destroy(human.gameObject);
        EngineLoop.Step();
        // Equal health with every next sheep set to type 0; a computer sheep at -400 stands on the
        // first lane.
        control.CurrentHp1 = control.CurrentHp2;
        control.listRandomSheep1[0] = control.listRandomSheep1[1] = control.listRandomSheep2[0] = 0;
        Spawn(1, false, 0, -400);
        ai.SendNextSheepChoice(LEVELAI.LV5);
        Assert.Equal(0, lanes[1]);
    }

    [Fact]
    public void RematchExitAndResumePaths()
    {
        var control = Match();
        control.CurrentHp2 = 0;
        control.OnChangeHealth();
        // After a win, Play Again shows the request panel with the waiting text and no answer
        // buttons; the wait ends when either a new match has loaded or the Play Again group has
        // shrunk to zero.
        Play.Click("PlayAgain Btn");
        Assert.True(Play.Find("Request Panel").activeSelf);
        Assert.Equal("Waiting for your opponent...", Play.Find("Text Noti").GetComponent<TMPro.TextMeshProUGUI>().text);
        Assert.False(Play.Find("Btn Panel").activeSelf);
        Assert.True(EngineLoop.RunUntil(() => SceneControl.Instance != control || Play.Find("PlayAgain group").transform.localScale == Vector3.zero, 4));

        control = Match(5);
        control.CurrentHp1 = 0;
        control.OnChangeHealth();
        // After a loss with seed 5, the wait ends on the answer buttons or on the group shrinking;
        // when the buttons show, the offer text is checked and accepting loads a new match.
        Assert.True(EngineLoop.RunUntil(() => Play.Find("Btn Panel").activeInHierarchy || Play.Find("PlayAgain group").transform.localScale == Vector3.zero, 6));
        if (Play.Find("Btn Panel").activeInHierarchy)
        {
            Assert.Equal("Your opponent wants to play again!", Play.Find("Text Noti").GetComponent<TMPro.TextMeshProUGUI>().text);
            Play.Click("Accept Btn");
            Assert.True(EngineLoop.RunUntil(() => SceneControl.Instance != control && SceneControl.Instance != null, 3));
        }

        control = Match();
        control.CurrentHp1 = 0;
        control.OnChangeHealth();
        Play.Click("Home Btn");
        Assert.True(EngineLoop.RunUntil(() => EngineLoop.ActiveScene == "Menu", 3));

        control = Match();
        Play.Click("Exit btn");
        // The exit button opens the warning panel, and resume hides it within one second.
        Assert.True(Play.Find("Warning Panel").activeSelf);
        Play.Click("Resume Btn");
        Assert.True(EngineLoop.RunUntil(() => !Play.Find("Warning Panel").activeSelf, 1));
        Play.Click("Exit btn");
        // Ending from the warning panel reports the match as lost with a 0 and returns to the
        // menu.
        Play.Click("End game Btn");
        Assert.True(Play.Logged("Analytics: Complete RandomModeWithAI 0"));
        Assert.True(EngineLoop.RunUntil(() => EngineLoop.ActiveScene == "Menu", 3));
    }
}
