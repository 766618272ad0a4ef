using System;
using System.Globalization;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Earth play: towers shoot grunts, drop pods, merging and the tower shop, each through the tutorial's own first
/// steps as a new player takes them; then the rules they rest on.
/// </summary>
public class EarthPlayTests
{
    /// <summary>The screen position "x y" of the n-th world object of that name on the screen.</summary>
    static string At(string screen, string name, int n = 0)
    {
        var line = screen.Split('\n').First(l => l.StartsWith(name + " @ "));
        return line.Substring(name.Length + 3).Trim().Split(' ')[n].Replace(',', ' ');
    }

    /// <summary>How many world objects of that name the screen shows.</summary>
    static int Count(string screen, string name) =>
        screen.Split('\n').Where(l => l.StartsWith(name + " @ ")).Select(l => l.Trim().Split(' ').Length - 2).FirstOrDefault();

    /// <summary>The number a label of the top bar shows.</summary>
    static double Shown(string screen, string label)
    {
        var line = screen.Split('\n').First(l => l.Contains("/Resources/" + label + ": "));
        return double.Parse(line.Substring(line.IndexOf(": ") + 2).Trim(), CultureInfo.InvariantCulture);
    }

    /// <summary>Where the player sees an object of the stage ("x y"), for a touch.</summary>
    static string Pos(Component c)
    {
        var p = Camera.main.WorldToScreenPoint(c.transform.position);
        return Mathf.RoundToInt(p.x) + " " + Mathf.RoundToInt(p.y);
    }

    static string Drag(Component from, Component to) => "touch " + Pos(from) + " " + Pos(to) + " 0.5";

    /// <summary>The welcome, then the tutorial's first pod, opened by a tap.</summary>
    static Play FirstTurret()
    {
        var play = new Play();
        play.Do("wait 5", "click Speech", "wait 1.2");
        play.Do("touch " + At(play.Screen(), "Pod"), "wait 3", "click Speech", "wait 0.5");
        return play;
    }

    /// <summary>
    /// On through the tutorial: a turret bought, merged with the first, and the "Tower Drop In" upgrade bought,
    /// after which a pod falls every 10 seconds.
    /// </summary>
    static Play PodsDropping()
    {
        var play = FirstTurret();
        play.Do("click Store", "wait 0.6", "click BuyBio", "wait 0.5", "click CloseStore", "wait 0.5");
        var s = play.Screen();
        play.Do("touch " + At(s, "Base", 1) + " " + At(s, "Base", 0) + " 0.5", "wait 7", "click Speech", "wait 1");
        play.Do("click Upgrades", "wait 0.5", "click BuyTowerDropIn", "wait 5", "click Speech", "wait 1");
        return play;
    }

    [Fact]
    public void TowersShootGruntsForBiomassShownInTheTopBar()
    {
        var play = FirstTurret();
        var s = play.Screen();
        Assert.True(Count(s, "Body") > 10);                 // grunts walk up the path
        Assert.Contains("Resources/BioMassIncome: +5", s);   // Turret 1: a grunt of 10 every 2 s
        double bio = Shown(s, "BioMass");
        Assert.True(bio > 1000);

        play.Do("wait 10");
        Assert.Equal(bio + 5 * 10, Shown(play.Screen(), "BioMass"));
        Assert.DoesNotContain("[Exception]", play.Log);
    }

    [Fact]
    public void DropPodsFallIntoFreeSlotsOpenByDragAndTheSixthPaysACoin()
    {
        var play = PodsDropping();
        play.Do("wait 40");
        var s = play.Screen();
        Assert.Equal(5, Count(s, "Pod"));
        Assert.Contains("Resources/Coins: 0", s);

        // One pod was opened by a tap already; a short drag opens each of these.
        for (int i = 0; i < 5; i++)
        {
            var p = At(s, "Pod", i).Split(' ');
            play.Do("touch " + p[0] + " " + p[1] + " " + (int.Parse(p[0]) + 100) + " " + p[1] + " 0.3");
        }
        play.Do("wait 3");
        s = play.Screen();
        Assert.Equal(0, Count(s, "Pod"));
        Assert.Equal(6, Count(s, "Base"));
        Assert.Contains("Resources/Coins: 1", s);
        Assert.DoesNotContain("[Exception]", play.Log);

        // Pods fill the two free slots; the next autosave keeps them for the next start.
        play.Do("wait 60");
        Assert.Equal(2, Count(play.Restart().Do("wait 1", "screen"), "Pod"));
    }

    [Fact]
    public void DraggingATurretOntoItsTwinMergesOntoAnotherTypeDoesNotOntoAFreeSlotMoves()
    {
        var play = FirstTurret();
        play.Do("click Store", "wait 0.6", "click BuyBio", "click BuyBio", "click BuyBio", "wait 0.5", "click CloseStore", "wait 0.5");
        var stage = Play.Find<Game>().Stages[0];
        var slots = stage.TowerSlots;
        Assert.Equal(4, stage.Towers.Count);

        // The tutorial's merge: the turret it put in slot 7 onto the first, in slot 4. A new level: the reveal.
        play.Do(Drag(slots[7], slots[4]), "wait 1");
        Assert.Equal("Turret 2", Play.Find<Reveal_TowerUnlocked>().NameText.text);
        Assert.Contains("[Analytics] Level Up {level=1,", play.Log);
        // Its opaque phase: only what the overlay camera draws is on screen.
        var reveal = play.Do("wait 1", "screen");
        Assert.Contains("Details/Name: Turret 2", reveal);
        Assert.DoesNotContain("Globe", reveal);
        // The name fades out before the reveal ends.
        Assert.DoesNotContain("Details/Name", play.Do("wait 3.2", "screen"));
        play.Do("wait 0.8", "click Speech");
        var t2 = slots[4].Tower;
        Assert.Equal("Turret 2", t2.Type.Name);
        var a = stage.Towers.First(t => t != t2);
        var b = stage.Towers.First(t => t != t2 && t != a);

        // A mistake: the Turret 2 dropped on a Turret 1 does not fuse.
        play.Do(Drag(t2, a), "wait 1");
        Assert.Equal(new[] { "Turret 1", "Turret 1", "Turret 2" }, stage.Towers.Select(t => t.Type.Name).OrderBy(n => n));
        Assert.NotNull(stage.GetSlotForTower(t2));

        // Onto a free slot it moves there: the one nearest the Turret 2.
        var near = stage.GetSlotForTower(t2).transform.position;
        var free = slots.Where(sl => sl.Available).OrderBy(sl => (sl.transform.position - near).sqrMagnitude).First();
        var from = stage.GetSlotForTower(a);
        play.Do(Drag(a, free), "wait 1");
        Assert.Same(a, free.Tower);
        Assert.True(from.Available);

        // The other Turret 1 onto it: a Turret 2, which fuses on its own with the one beside it.
        play.Do(Drag(b, a), "wait 2");
        Assert.Equal("Turret 3", Play.Find<Reveal_TowerUnlocked>().NameText.text);
        play.Do("wait 5");
        Assert.Equal(new[] { "Turret 3" }, stage.Towers.Select(t => t.Type.Name));
        Assert.DoesNotContain("[Exception]", play.Log);
    }

    [Fact]
    public void TowerShopSellsForBiomassAndCoinsUntilMoneyOrSpaceRunsOut()
    {
        var play = FirstTurret();
        var game = Play.Find<Game>();
        play.Do("click Store", "wait 0.6");
        var s = play.Screen();
        Assert.Contains("TowerRow(Clone)/BuyBio/Text: 100", s);
        double bio = Shown(s, "BioMass");
        play.Do("click BuyBio", "wait 0.1");
        s = play.Screen();
        Assert.Contains("TowerRow(Clone)/BuyBio/Text: 115", s);     // ×1.15 a purchase
        Assert.Contains("TowerRow(Clone)/PurchasedCount: 1 purchased", s);
        Assert.True(Shown(s, "BioMass") < bio - 100 + 20);

        // Too little biomass: the button turns red and a tap buys nothing. Too few coins: an offer of more.
        game.NotifyBioMassConsume(game.BioMass - 50);
        play.Do("wait 0.1", "click BuyBio", "wait 0.1");
        Assert.Equal(2, game.Stages[0].Towers.Count);
        Assert.True(game.BioMass < 100);
        play.Do("click BuyCoin", "wait 0.5");
        Assert.Contains("You don't have enough coins for this item.", play.Screen());
        play.Do("click Cancel", "wait 0.5");

        // Coins: the first coin purchase asks first.
        game.NotifyCoinIncome(100);
        play.Do("click BuyCoin", "wait 0.5");
        Assert.Contains("Do you want to buy this turret with coins?", play.Screen());
        play.Do("click Confirm", "wait 0.5");
        Assert.Contains("Resources/Coins: 95", play.Screen());

        // Then without asking, until the eight slots are full: "No space".
        for (int i = 0; i < 5; i++)
            play.Do("click BuyCoin");
        play.Do("wait 0.5");
        Assert.Equal(8, game.Stages[0].Towers.Count);
        double coins = game.Coins;
        play.Do("click BuyCoin", "wait 0.5");
        s = play.Screen();
        Assert.Contains("Fuse some towers to make more space.", s);
        Assert.Equal(coins, game.Coins);
        Assert.DoesNotContain("[Exception]", play.Log);
    }

    // ---- Rules

    [Fact]
    public void AKillPaysItsGruntsIncomeTimesTheFactorDoubledWhenBuffedAndWhenGolden()
    {
        new Play();
        var game = Play.Find<Game>();
        var stage = game.Stages[0];
        var type = stage.TowerTypes[0];
        var tower = stage.Spawn(type, stage.TowerSlots[0]);
        var grunt = stage.Spawner.GruntTypes[2];
        double Kill()
        {
            double before = game.BioMass;
            grunt.Create(stage).Die(tower);
            return game.BioMass - before;
        }
        float f = game.ProductionFactor;

        Assert.Equal(60 * f, Kill(), 3);                     // the grunt's income, not the tower's
        type.GoldenState = TowerType.GoldenStates.Unlocked;
        Assert.Equal(60 * f, Kill(), 3);                     // golden only once enabled
        type.GoldenState = TowerType.GoldenStates.Enabled;
        Assert.Equal(120 * f, Kill(), 3);
        stage.BuffArea(tower.transform.position);
        Assert.Equal(240 * f, Kill(), 3);
        stage.BuffArea(tower.transform.position + Vector3.right * 5);
        Assert.Equal(120 * f, Kill(), 3);                    // outside the dragged area
    }

    [Fact]
    public void TheBoxDropperWaitsForPermissionItsIntervalAndAFreeSlot()
    {
        var play = new Play();
        var stage = Play.Find<Game>().Stages[0];
        var dropper = stage.BoxDropper;
        int Pods() => stage.Towers.Count(t => t is TowerBox);

        dropper.Step(TimeSpan.FromSeconds(30));
        Assert.Equal(0, Pods());                             // not before "Tower Drop In"
        Assert.Equal(float.PositiveInfinity, dropper.GetTimeTillDrop());

        dropper.AllowDrop = true;
        dropper.NextDropSlotId = 2;
        dropper.Step(TimeSpan.FromSeconds(9.9));
        Assert.Equal(0, Pods());
        dropper.Step(TimeSpan.FromSeconds(0.2));
        play.Do("wait 1");                                   // the pod falls in
        Assert.True(HoldsPod(stage, 2));

        // With every slot taken the timer runs on, and the pod falls as soon as one frees.
        for (int i = 0; i < stage.TowerSlots.Length; i++)
            if (stage.TowerSlots[i].Available)
                stage.Spawn(stage.TowerTypes[0], stage.TowerSlots[i]);
        dropper.Step(TimeSpan.FromSeconds(30));
        Assert.Equal(1, Pods());
        Assert.True(dropper.IsStopped());
        var freed = stage.TowerSlots[5].Tower;
        stage.TowerSlots[5].Unbind(freed);
        freed.Destroy();
        dropper.Step(TimeSpan.Zero);
        play.Do("wait 1");
        Assert.Equal(2, Pods());
        Assert.True(HoldsPod(stage, 5));

        // A slot that holds its tower from its start (as a scene has it) is taken until the tower leaves.
        var built = UnityEngine.Object.Instantiate(stage.TowerSlots[5], stage.World);
        Assert.False(built.Available);
        built.Unbind(built.Tower);
        Assert.True(built.Available);
    }

    static bool HoldsPod(Stage stage, int slot) => stage.TowerSlots[slot].Tower is TowerBox;

    [Fact]
    public void AMergeGivesTheNextTierInItsSlotTheLastTierMovesOnAndAFullNextStageRefuses()
    {
        var play = new Play();
        var game = Play.Find<Game>();
        Stage earth = game.Stages[0], orbit = game.Stages[1];
        var slots = earth.TowerSlots;
        Tower Merge(int type, int a, int b)
        {
            var t1 = earth.Spawn(earth.TowerTypes[type], slots[a]);
            var t2 = earth.Spawn(earth.TowerTypes[type], slots[b]);
            slots[b].Unbind(t2);                              // as a drag lifts it
            return earth.Merge(t1, t2);
        }

        var merged = Merge(0, 0, 1);
        Assert.Equal("Turret 2", merged.Type.Name);
        Assert.Same(merged, slots[0].Tower);
        Assert.True(slots[1].Available);
        Assert.Equal(1, game.Stats.MaxTowerLevel);

        merged = Merge(5, 2, 3);
        Assert.Same(orbit, merged.Stage);
        Assert.Equal("Turret 7", merged.Type.Name);
        Assert.True(slots[2].Available);

        while (orbit.Spawn() != null) { }
        Assert.Null(Merge(5, 2, 3));
        Assert.Equal("Turret 6", slots[2].Tower.Type.Name);
        play.Do("wait 0.5");
        var s = play.Screen();
        Assert.Contains("Fuse failed", s);
        Assert.Contains("Fuse some turrets in Orbit to make room for this turrets!", s);
        play.Do("wait 6");                                    // the reveals end (their count is static)
    }
}
