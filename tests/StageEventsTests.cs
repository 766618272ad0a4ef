using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

/// <summary>
/// Jobs 15-20: gifts and golden turrets, the black hole, restarts and resets, the artillery bar,
/// the cargo ship and the rank badge; then the rules they rest on.
/// </summary>
public class StageEventsTests
{
    /// <summary>The screen positions "x,y" of the world objects of that name.</summary>
    static string[] At(string screen, string name)
    {
        var m = Regex.Match(screen, "^" + Regex.Escape(name) + " @ (.*)$", RegexOptions.Multiline);
        return m.Success ? m.Groups[1].Value.Trim().Split(' ') : new string[0];
    }

    static string Tap(string at) => "touch " + at.Replace(',', ' ');

    static string Drag(string from, string to) => Tap(from) + " " + to.Replace(',', ' ') + " 0.5";

    /// <summary>Two towers of the stage's tier, placed in slots 0 and 1 and dragged together by touch.</summary>
    static void Merge(Play play, Game game, int sid, int tier)
    {
        var s = game.Stages[sid];
        s.Spawn(s.TowerTypes[tier], s.TowerSlots[0]);
        s.Spawn(s.TowerTypes[tier], s.TowerSlots[1]);
        game.SetStage(sid);
        var p = At(play.Do("wait 2", "screen"), "Base");
        play.Do(Drag(p[0], p[1]), "wait 3");
    }

    [Fact]
    public void GiftOpensIntoAGoldenTurretToggledInTheShop()
    {
        var play = new Play();
        // The tutorial's first pod, opened: the store button shows.
        var pod = At(play.Do("wait 5", "click Speech", "wait 1.2", "screen"), "Pod");
        play.Do(Tap(pod[0]), "wait 3", "click Speech", "wait 0.5");
        var game = Play.Find<Game>();
        Assert.Empty(game.Stages[0].Gifts);

        // One restart later a gift waits on Earth.
        game.RestartGame();
        var gift = At(play.Do("wait 1", "screen"), "Box");
        Assert.Single(gift);
        var screen = play.Do(Tap(gift[0]), "wait 0.5", "screen");
        Assert.Contains("Background @", screen);
        Assert.Single(game.Shop.AllTowerTypes, t => t.GoldenState == TowerType.GoldenStates.Unlocked);
        Assert.Empty(At(play.Do("wait 6", "screen"), "Box"));

        // The shop's rows share their names, so the first row (Turret 1) is the one a click reaches.
        game.Shop.AllTowerTypes[0].GoldenState = TowerType.GoldenStates.Unlocked;
        play.Do("click Store", "wait 1");
        Assert.Contains("/s x2", play.Screen());
        play.Do("click GoldToggle", "wait 0.5");
        Assert.Equal(TowerType.GoldenStates.Enabled, game.Shop.AllTowerTypes[0].GoldenState);
        play.Do("click GoldToggle", "wait 0.5");
        Assert.Equal(TowerType.GoldenStates.Unlocked, game.Shop.AllTowerTypes[0].GoldenState);
        Assert.DoesNotContain("[Exception]", play.Log);
    }

    [Fact]
    public void LastTierMergeGrowsTheBlackHoleWherePlanetsFallInAndPay()
    {
        var play = new Play();
        play.Do("wait 2");
        var game = Play.Find<Game>();
        Merge(play, game, 2, 5);
        var screen = play.Do("wait 0.5", "screen");
        Assert.Contains("StageName: Black Hole", screen);
        Assert.Contains("BlackHoleLevel: Level: 1", screen);
        Assert.Contains("Plane0 @", screen); // the BlackHoleData scene's swirl

        // A tap spawns a planet; a second tap within 2 s does not.
        int Planets() => At(play.Screen(), "Visual").Length - 1;
        int before = Planets();
        play.Do("touch 540 1500", "wait 0.1");
        Assert.Equal(before + 1, Planets());
        play.Do("touch 540 1500", "wait 0.1");
        Assert.Equal(before + 1, Planets());

        var bio = game.BioMass;
        play.Do("wait 6");
        Assert.True(game.BioMass >= bio + 393206, "a planet fallen in pays 393206 a level");
        Assert.DoesNotContain("[Exception]", play.Log);
    }

    [Fact]
    public void RecreateBelowTheRequiredLevelRefusesThenRestartsAndResets()
    {
        var play = new Play();
        play.Do("wait 2");
        var game = Play.Find<Game>();
        var hole = game.Stages[3];
        hole.Spawn();
        game.SetStage(3);
        var screen = play.Do("wait 3", "click Recreate", "wait 0.5", "screen");
        Assert.Contains("The black hole must reach level 4", screen);

        hole.Spawn(); hole.Spawn(); hole.Spawn();
        screen = play.Do("click FailedRecreateOK", "wait 0.5", "click Recreate", "wait 0.5", "click RecreateYes", "wait 3", "screen");
        Assert.Contains("StageName: Earth", screen);
        Assert.Contains("BioMass: 1000", screen);
        Assert.Contains("Coins: 30", screen);
        Assert.Contains("BioMassBonus: +10%", screen);
        Assert.Equal(0, ((StageBlackHole)hole).Level);

        // The soft reset: a restart that also starts the tutorial again.
        screen = play.Do("click Menu", "wait 1", "click FactoryReset", "wait 2", "click CloseMenu", "wait 1", "screen");
        Assert.Contains("Coins: 60", screen);
        Assert.Contains("BioMassBonus: +21%", screen);
        Assert.Contains("Welcome to the front line", screen);

        // The full reset wipes the save and loads the scene again: a new game.
        var prefs = Path.Combine(play.Dir, "PlayerPrefs.txt");
        game.SaveGame();
        Assert.Contains("GAME_Save", File.ReadAllText(prefs));
        screen = play.Do("click Menu", "wait 1", "click Settings", "wait 0.5", "click ResetGame", "wait 0.5", "click Confirm", "wait 3", "screen");
        Assert.DoesNotContain("GAME_Save", File.ReadAllText(prefs));
        Assert.Contains("Coins: 0", screen);
        Assert.DoesNotContain("BioMassBonus", screen);
        Assert.Equal(0, Play.Find<Game>().Stats.RestartCount);
        Assert.DoesNotContain("[Exception]", play.Log);
    }

    [Fact]
    public void MergesFillTheArtilleryBarWhoseAsteroidsPay()
    {
        var play = new Play();
        play.Do("wait 2");
        var game = Play.Find<Game>();
        Assert.Contains("is not interactable", play.Do("click Artillery"));
        Assert.DoesNotContain("Asteroid field!", play.Log);

        for (int i = 0; i < 49; i++)
            game.Stats.NotifyMerge(null, 0);
        Merge(play, game, 0, 0);
        play.Do("wait 3"); // the unlock reveal
        Assert.Contains("Artillery/Text: Artillery", play.Screen());
        var bio = game.BioMass;
        play.Do("click Artillery", "wait 0.2");
        Assert.Contains("Asteroid field!", play.Log);
        Assert.True(game.BioMass > bio);
        Assert.Contains("Asteroid(Clone) @", play.Do("wait 1", "screen"));
        Assert.DoesNotContain("Artillery/Text", play.Do("wait 3", "screen"));
    }

    [Fact]
    public void TappedCargoShipCarryingACoinPaysIt()
    {
        var play = new Play();
        play.Do("wait 2");
        var game = Play.Find<Game>();
        game.Stages[1].Spawn();
        play.Do("wait 0.5", "click NextStage", "wait 3");
        var ship = game.Stages[1].Entities.OfType<CargoShip>().First();
        // Flights are rolled again (as at the ship's start) until one carries a coin.
        for (int i = 0; i < 300 && !ship.CoinPivot.gameObject.activeSelf; i++)
        {
            ship.Start();
            play.Do("wait 0.03");
        }
        var screen = play.Do("wait 16", "screen");
        var coin = At(screen, "Coin");
        Assert.Single(coin);
        var coins = game.Coins;
        play.Do(Tap(coin[0]), "wait 1");
        Assert.Equal(coins + 1, game.Coins);
        Assert.Empty(At(play.Screen(), "Coin"));
    }

    [Fact]
    public void RankBadgeRisesWithTheUnlockedStage()
    {
        var play = new Play();
        Assert.Contains("Rank/RankImage: [Rank0]", play.Do("wait 2", "screen"));
        Merge(play, Play.Find<Game>(), 0, 5);
        Assert.Contains("Rank/RankImage: [Rank1]", play.Do("wait 10", "screen"));
    }

    [Fact]
    public void GiftsFollowRestartsAndLevelsAndAGiftOfAGoldenTypePaysCoins()
    {
        var play = new Play();
        play.Do("wait 1");
        var game = Play.Find<Game>();
        game.UpdateGifts();
        Assert.All(game.Stages, s => Assert.Empty(s.Gifts));

        // A restart allows one gift (three with the tower level); a stage holds one at a time.
        game.RestartGame();
        game.UpdateGifts();
        Assert.Single(game.Stages[0].Gifts);

        // The gift pattern 1,1,0: two new golden types, then one already golden, paid as 5 coins.
        var gift = game.Stages[0].Gifts[0];
        game.NotifyGiftOpened(gift);
        game.NotifyGiftOpened(gift);
        var coins = game.Coins;
        game.NotifyGiftOpened(gift);
        play.Do("wait 6");
        Assert.Equal(2, game.Shop.AllTowerTypes.Count(t => t.GoldenState != TowerType.GoldenStates.None));
        Assert.Equal(coins + 5, game.Coins);
    }

    [Fact]
    public void BlackHoleStopsAtItsCriticalMassKeepsItsLevelAndHasNoArtillery()
    {
        var play = new Play();
        play.Do("wait 1");
        var game = Play.Find<Game>();
        var hole = (StageBlackHole)game.Stages[3];
        for (int i = 0; i < 4; i++)
            Assert.NotNull(hole.Spawn());
        Assert.Null(hole.Spawn());

        Merge(play, game, 2, 5);
        Assert.Contains("Black hole is too unstable!", play.Screen());
        Assert.Equal(4, hole.Level);

        for (int i = 0; i < 50; i++)
            game.Stats.NotifyMerge(null, 0);
        play.Do("click MessageOK");
        game.SetStage(3);
        Assert.Contains("is not interactable", play.Do("wait 3", "click Artillery"));

        hole.NotifySlotChanged();
        game.SaveGame();
        play.Restart().Do("wait 1");
        Assert.Equal(4, ((StageBlackHole)Play.Find<Game>().Stages[3]).Level);
    }
}
