/*
 * Drives the game through Play's text commands ("wait", "click", "touch", "key", "screen") and
 * checks the screen dump, the log and the alien stage's entities. Each test gets its own Play from
 * GoToAlien, already moved to the home world by the Alien button. Touch turns a world object's
 * name into the pixel position the dump lists for it, and All and Platform read the stage's
 * entities by type. Some tests call game methods directly, such as EndConstruct or the
 * Coordinator, to reach a state without playing through it.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

/// <summary>
/// Job 29, the alien home world: the "Home world" button, building, units, fights, minerals and the
/// routine the stage runs while its page is active.
/// </summary>
public class AlienTests
{
    static Play GoToAlien()
    {
        var play = new Play();
        play.Do("wait 2", "click Alien", "wait 2");
        return play;
    }

    /// <summary>Taps the world object the screen shows under that name.</summary>
    static void Touch(Play play, string name)
    {
        // The dump lists world objects as lines like "BotBox @ 320,1400". Multiline mode lets ^
        // match at the start of any line, and Escape makes names such as "SoldierBox(Clone)" match
        // literally. Groups 1 and 2 then become "touch 320 1400".
        var m = Regex.Match(play.Screen(), "^" + Regex.Escape(name) + " @ (\\d+),(\\d+)", RegexOptions.Multiline);
        Assert.True(m.Success, name + " is not on screen");
        play.Do("touch " + m.Groups[1] + " " + m.Groups[2]);
    }

    /// <summary>
    /// Entities are read again on every call, so an array taken before a wait does not include
    /// units made later.
    /// </summary>
    static T[] All<T>() => Play.Find<AlienStage>().Entities.OfType<T>().ToArray();

    /// <summary>
    /// The index follows Entities order and throws if there are not that many platforms.
    /// </summary>
    static TerranPlatform Platform(int i) => All<TerranPlatform>()[i];

    [Fact]
    public void HomeWorldButtonGoesThereAndEarthBack_ARevisitSkipsTheDoneOrders()
    {
        var play = GoToAlien();
        var game = Play.Find<Game>();
        var screen = play.Screen();
        Assert.Contains("AlienPage/AlienTopBar/Earth/Text: Earth", screen);
        Assert.Contains("AlienGate @", screen);
        Assert.Contains("Officer/SpeechBubble/SpeechText: Captain, this is the alien home world! Open the bot box.", screen);
        Assert.IsType<AlienStage>(game.Stage);

        // The stage is kept in a local so its entities can still be checked after the Earth button
        // leaves it.
        play.Do("click Speech", "wait 1");
        Touch(play, "BotBox");
        play.Do("wait 2");
        var stage = Play.Find<AlienStage>();
        play.Do("click Earth", "wait 1");
        screen = play.Screen();
        Assert.Contains("Navigation/Alien/Text: Home world", screen);
        Assert.DoesNotContain("AlienGate @", screen);
        Assert.DoesNotContain("AReticle", screen);
        Assert.DoesNotContain("Officer/SpeechBubble", screen);
        Assert.IsNotType<AlienStage>(game.Stage);
        play.Do("wait 5");
        Assert.DoesNotContain(stage.Entities, e => e is AGrunt); // the home world rests while away

        // Back again: the part whose Wait already holds (a bot exists) is skipped silently.
        screen = play.Do("click Alien", "wait 2", "screen");
        Assert.DoesNotContain("Open the bot box", screen);
        Assert.Contains("Officer/SpeechBubble/SpeechText: Tap a platform and have the bot build a turret.", screen);
        // Both clicks on Alien count, so two visits are expected.
        Assert.Equal(2, game.Stats.AlienStats.VisitCount);

        // The back key returns to Earth as the Earth button does.
        screen = play.Do("key Escape", "wait 3", "screen");
        Assert.Contains("Pod @", screen);
        Assert.DoesNotContain("AlienGate @", screen);
        Assert.DoesNotContain("[Exception]", play.Log);
    }

    [Fact]
    public void ABotBuildsOnATappedPlatform_WithoutABotTheUnemployedMessage()
    {
        var play = GoToAlien();
        // The Construct button is tried before any bot exists, which must bring up the message box
        // and build nothing.
        Touch(play, "Platform0");
        var screen = play.Do("click Construct", "screen");
        Assert.Contains("MessageBox/Box/Title: Unemployed", screen);
        Assert.DoesNotContain("TerranTower(Clone)", screen);

        play.Do("click MessageOK", "wait 1");
        Touch(play, "BotBox");
        play.Do("wait 3");
        Touch(play, "Platform0");
        Assert.Contains("AlienBuild/Box/Title: Construct Turret", play.Screen());
        // The six-second wait gives the bot time to finish the turret.
        screen = play.Do("click Construct", "wait 6", "screen");
        Assert.Contains("TerranTower(Clone) @", screen);
        // Single also fails if more than one tower was made.
        Assert.Same(All<TerranTower>().Single(), Platform(0).Tower);
        Assert.DoesNotContain("[Exception]", play.Log);
    }

    [Fact]
    public void SpawnersMakeUnits_TheSelectedTypeGoesWhereTappedAndAttacks()
    {
        var play = GoToAlien();
        // Construction on platform 1 ends at once with its PrefabOverride, so no bot has to build
        // it.
        Platform(1).EndConstruct(Platform(1).PrefabOverride);
        play.Do("wait 1");
        Touch(play, "BotBox");
        Touch(play, "SoldierBox(Clone)");
        play.Do("wait 3", "click UnitSoldiers");
        var bot = All<TerranBot>().Single();
        var soldier = All<TerranSoldier>().Single();
        var botAt = bot.transform.position;

        // The bot was not in the selected unit type, so the ground tap must move only the soldier.
        play.Do("touch 540 1000", "wait 3");
        // The camera ray through the tapped pixel is projected to a world point, and the soldier
        // must end within 0.5 units of it.
        var ground = Camera.main.ScreenPointToRay(new Vector2(540, 1000)).ProjectTo(Vector3.up, Vector3.zero);
        Assert.True((soldier.transform.position - ground).magnitude < 0.5f);
        Assert.Equal(botAt, bot.transform.position);

        Touch(play, "AlienTendril");
        var tendril = All<AlienTendril>().Single();
        // Touching the tendril while soldiers are selected makes it the soldier's target.
        Assert.Same(tendril, soldier.Target.Entity);
        Assert.Contains("AReticle(Clone) @", play.Do("wait 0.5", "screen"));
        play.Do("wait 5");
        Assert.True(tendril.IsDead);
        // Soldiers start at 2 HP, as the next test's loop also assumes, so any hit leaves less.
        Assert.True(soldier.Health.HP < 2); // the tendril strikes back
        Assert.DoesNotContain("[Exception]", play.Log);
    }

    [Fact]
    public void TurretsBesideTheCrystalBringDownTheGateOnceTheTendrilFalls()
    {
        var play = GoToAlien();
        var tower = Play.Find<AlienStage>().TowerPrefab;
        // Both platforms get the stage's TowerPrefab directly, with no bot or build menu.
        Platform(2).EndConstruct(tower);
        Platform(3).EndConstruct(tower);
        var tendril = All<AlienTendril>().Single();
        var gate = All<AlienGate>().Single();

        // The turret beside the tendril shoots it first, so the crystal is not yet powered.
        play.Do("wait 3");
        Assert.True(tendril.Health.HP < 3);
        Assert.Equal(5f, gate.Health.HP);
        Assert.Contains(UnityEngine.Object.FindObjectsOfType<UIHPBar>(), b => b.ChargeBar.fillAmount < 1);

        // The loop takes at most 40 one-second waits. It stops early because a destroyed
        // UnityEngine.Object compares equal to null.
        for (int i = 0; i < 40 && gate != null; i++)
            play.Do("wait 1");
        Assert.True(tendril.IsDead);
        Assert.True(gate == null);
        Assert.DoesNotContain("AlienGate @", play.Screen());
        Assert.DoesNotContain("[Exception]", play.Log);
    }

    [Fact]
    public void GruntsFromTheAlienSpawnerAttackUnits()
    {
        var play = GoToAlien();
        Platform(1).EndConstruct(Platform(1).PrefabOverride);
        play.Do("wait 1");
        Touch(play, "SoldierBox(Clone)");
        play.Do("wait 2");
        // The soldier waits by the spawner's rally point, out of its own reach of the spawner.
        var near = Camera.main.WorldToScreenPoint(Play.Find<AlienStage>().transform.TransformPoint(3, 0, 2));
        play.Do("touch " + (int)near.x + " " + (int)near.y);
        var soldier = All<TerranSoldier>().Single();
        // The attacking grunt stretches along z and back with each hit.
        var z = new System.Collections.Generic.List<float>();
        // The loop takes at most 1800 steps of 0.05, which is 90 in total. It stops as soon as the
        // soldier is destroyed or loses HP, and samples every grunt's z scale at each step.
        for (int i = 0; i < 1800 && soldier != null && soldier.Health.HP == 2; i++)
        {
            play.Do("wait 0.05");
            z.AddRange(All<AGrunt>().Select(g => g.transform.localScale.z));
        }
        // A null soldier means it was destroyed, which also counts as being attacked.
        Assert.True(soldier == null || soldier.Health.HP < 2);
        Assert.Contains(z, v => v > 1.05f);
        Assert.DoesNotContain("[Exception]", play.Log);
    }

    [Fact]
    public void ATappedMineralIsHarvestedAndRegrowsInAMinute()
    {
        var play = GoToAlien();
        var mineral = All<AlienMineral>().Single();
        Assert.True(mineral.CanBeInteractedWith);
        Touch(play, "AlienMineral");
        play.Do("wait 1");
        Assert.False(mineral.CanBeInteractedWith);
        // Harvesting shrinks the mineral below a fifth of its size, and after 60 seconds the scale
        // is exactly 1 again.
        Assert.True(mineral.transform.localScale.x < 0.2f);
        play.Do("wait 60");
        Assert.True(mineral.CanBeInteractedWith);
        Assert.Equal(1f, mineral.transform.localScale.x);
    }

    [Fact]
    public void TheRoutineSpeaksThroughTheDialogManagerAndTheHandPressesTheNamedItem()
    {
        var play = GoToAlien();
        var hand = Play.Find<Game>().Tutorial.GetHand();
        play.Do("click Speech");
        // Dismissing the first speech points the hand at the bot box.
        Assert.Equal(Tutorial.HandData.Actions.Press, hand.Action);
        Assert.Equal("BotBox", hand.Targets.Single().name);

        // The Earth tutorial shares the hand, so each hint is read at once.
        Touch(play, "BotBox");
        Assert.Contains("Officer/SpeechBubble/SpeechText: Tap a platform", play.Do("wait 0.1", "screen"));
        Assert.Equal(Tutorial.HandData.Actions.Stop, hand.Action);
        play.Do("click Speech");
        Assert.Same(Platform(0), hand.Targets.Single());
    }

    [Fact]
    public void ARoutineIsParsedAndSteppedThroughTheCoordinatorWithTheGamesCommands()
    {
        var play = GoToAlien();
        var game = Play.Find<Game>();
        var hand = game.Tutorial.GetHand();
        // The text has seven lines, a comment line and a blank line among them. Only the five
        // orders are counted: Dialogue, Tap, Wait, Launch and Wait.
        var text = "// orders\n\nDialogue Captain: Hold the line.\nTap Alien.TerranPlatform[1]\nWait InEarth\nLaunch now\nWait Alien.Nonsense > 1\n";
        var reference = new RoutineReference() { Asset = new TextAsset(text) };
        Assert.Equal(5, RoutineParser.LoadRoutine(reference.Asset).Instructions.Length);

        // The stage's own routine is ended first, through its EXE_Active field passed by ref.
        game.Coordinator.EndExecution(ref Play.Find<AlienStage>().Scripts.EXE_Active);
        var exe = game.Coordinator.BeginExecution(reference);
        Assert.Contains("Captain/SpeechBubble/SpeechText: Hold the line.", play.Do("wait 0.1", "screen"));
        play.Do("click Speech");
        // The count starts at zero, so Dialogue is 0, Tap is 1 and Wait InEarth is 2. The Tap of
        // TerranPlatform[1] has already put the hand on platform 1.
        Assert.Equal(2, exe.InstructionId); // Wait InEarth holds in the alien home world
        Assert.Same(Platform(1), hand.Targets.Single());

        // Going to Earth lets Wait InEarth pass. The unknown Launch command and the unreadable
        // expression are then logged and stepped past, leaving index 4, the last Wait.
        play.Do("click Earth");
        Assert.Equal(Tutorial.HandData.Actions.Stop, hand.Action);
        Assert.Contains("Routine command not handled: Launch", play.Log);
        Assert.Contains("Routine expression not understood: Alien.Nonsense > 1", play.Log);
        Assert.Equal(4, exe.InstructionId);
        game.Coordinator.EndExecution(ref exe);
        // EndExecution takes the routine by ref and leaves the caller's variable null.
        Assert.Null(exe);
    }
}
