/*
 * Drives whole games through Play to check saving and loading: autosave timing, what a reload
 * restores, time away, clock tampering, cloud saves across two installs, backup rotation, and
 * corrupt or version-mismatched slots. Each test changes the running Game, saves through its
 * Persistence or waits for the autosave, then calls Restart. It inspects the new game through its
 * screen dump, log and objects. Local saves are base64 strings in PlayerPrefs under GameSaveKey,
 * with backups under the same key plus a slot number. Saves is evaluated anew on each use, so it
 * follows the Game of the latest restart.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class SaveTests
{
    static Persistence Saves => Play.Find<Game>().Persistence;

    /// <summary>
    /// Slot 0 is the main key itself, while slot n appends n, so slot 2 reads GameSaveKey + "2"; it
    /// is loaded as a local save.
    /// </summary>
    static GameMeta Slot(int slot) =>
        Saves.LoadGameMeta(Saves.TryLoadLocalData(Persistence.GameSaveKey + (slot == 0 ? "" : slot.ToString())), Persistence.LoadSource.Local);

    /// <summary>Writes slot 0 through the game's own serializer, as a save of the given version.</summary>
    static void WriteSlot0(int version)
    {
        var mstream = new MemoryStream();
        // The version goes into the writer, so the game serializes by that version's rules. It is
        // also written inline at the front of the stream, ahead of the game data.
        var writer = new SerialWriter(mstream) { Version = version };
        writer.SerializeInline(version);
        var meta = new GameMeta();
        Game.Serialize(writer, Play.Find<Game>(), ref meta);
        writer.Flush();
        // Stored as base64 under the slot 0 key, replacing whatever save was there.
        PlayerPrefs.SetString(Persistence.GameSaveKey, Convert.ToBase64String(mstream.ToArray()));
    }

    [Fact]
    public void AutosaveAfterAMinuteIsLoadedOnTheNextStart()
    {
        var play = new Play();
        // At 59 seconds no save has been written yet, so every change below must be captured by
        // the first autosave.
        play.Do("wait 59");
        var game = Play.Find<Game>();
        Assert.True(game.Tutorial.HasPassed(20));
        game.Stages[0].Spawn(game.Stages[0].TowerTypes[1], game.Stages[0].TowerSlots[7]);
        game.Stages[1].Spawn(game.Stages[1].TowerTypes[2]);
        game.Stages[2].Spawn(game.Stages[2].TowerTypes[1]);
        for (int i = 0; i < 3; i++)
            game.Stages[i].NotifySlotChanged();
        var fileId = game.Stages[1].TowerTypes[2].FileId;
        game.NotifyCoinIncome(40);
        game.Stats.RestartCount = 3;
        game.Stats.TotalMerges = 40;
        // Firing the artillery empties its bar, and the reload must keep that state.
        game.ArtilleryBar.Invoke();
        game.Shop.AllTowerTypes[1].BuyCountBio = 5;
        game.Shop.AllTowerTypes[1].GoldenState = TowerType.GoldenStates.Unlocked;
        game.Purchases.Items[0].PurchaseCount = 1;
        game.TaskManager.Tasks[0].CompleteCount = 1;
        Assert.DoesNotContain("Data size", play.Log);
        // 1.5 more seconds passes the 60-second mark, and the autosave logs its data size.
        play.Do("wait 1.5");
        Assert.Contains("Data size", play.Log);
        var saved = Slot(0);

        play = play.Restart();
        game = Play.Find<Game>();
        // The first frame's catch-up may pay each tower off screen the shot its new timeline starts with.
        double firstShots = 0;
        foreach (var stage in game.Stages)
            if (stage != game.Stage)
                foreach (var tower in stage.Towers)
                    firstShots += tower.Type.GruntTypes.Max(t => t.Grunt.Income) * game.ProductionFactor;
        // The biomass may only grow across the restart. It may reach at most 1% over the saved
        // amount, plus one top income shot per off-screen tower scaled by the production factor.
        // For example, a saved 1000 with one such tower earning 5 at factor 1 allows up to 1010 +
        // 5 = 1015.
        Assert.InRange(game.BioMass, saved.Biomass, saved.Biomass * 1.01 + firstShots);
        Assert.True(game.Tutorial.HasPassed(20));
        play.Do("wait 2");
        Assert.Contains("Resources/Coins: 40", play.Screen());
        Assert.Contains("Barrel @ 820,432", play.Screen());
        Assert.Single(game.StageMetas[1].Towers, t => t && t.Type.FileId == fileId);
        Assert.Single(game.StageMetas[2].Towers, t => t);
        Assert.Equal(3, game.Stats.RestartCount);
        Assert.Equal(5, game.Shop.AllTowerTypes[1].BuyCountBio);
        Assert.Equal(TowerType.GoldenStates.Unlocked, game.Shop.AllTowerTypes[1].GoldenState);
        Assert.Equal(1, game.Purchases.Items[0].PurchaseCount);
        Assert.Equal(1, game.TaskManager.Tasks[0].CompleteCount);
        // The bar is still under a fifth full after the reload, so its emptied state was saved.
        Assert.True(game.ArtilleryBar.FillRect.anchorMax.x < 0.2f);
    }

    /// <summary>A game past tower level 2, with a turret on Earth that earns while away.</summary>
    static Play StartWithAThirdTierTurret()
    {
        var play = new Play();
        play.Do("wait 2");
        var game = Play.Find<Game>();
        game.Stages[0].Spawn(game.Stages[0].TowerTypes[2]);
        game.Stages[0].NotifySlotChanged();
        // Recording tower level 2 puts the player past it for the welcome-back payout.
        game.Stats.MaxTowerLevel = 2;
        return play;
    }

    [Fact]
    public void TimeAwayIsReplayedAndCollectedWithDailyCoins()
    {
        var play = StartWithAThirdTierTurret();
        var game = Play.Find<Game>();
        var away = DateTime.UtcNow.AddDays(-2);
        // Setting the last update two days back makes the next start treat that time as time away.
        game.UpdateTime = away;
        game.Persistence.PerformSave(false);

        play = play.Restart();
        play.Do("wait 1");
        var screen = play.Screen();
        // The calendar-day difference, kept at least 0. The daily coins shown must equal it, and
        // their description appears only when it is above zero.
        var days = Math.Max(0, DateTime.UtcNow.DayOfYear - away.DayOfYear);
        Assert.Contains("IdleIncome/Box/Title: Welcome back!", screen);
        Assert.Matches(@"CollectedBiomass: \+[0-9.]+k", screen);
        Assert.Contains("Resources/Coins: " + days, screen);
        if (days > 0)
            Assert.Contains("CoinsDescription: Daily coins for " + days + " days", screen);
        // Collecting closes the welcome dialog.
        play.Do("click Collect", "wait 1");
        Assert.DoesNotContain("Welcome back!", play.Screen());
    }

    [Fact]
    public void ClockSetBackIsCaughtAndReleasedAfterHalfAnHourOfPlay()
    {
        var play = StartWithAThirdTierTurret();
        var game = Play.Find<Game>();
        // A last update a day in the future reads as a clock that was set back.
        game.UpdateTime = DateTime.UtcNow.AddDays(1);
        // 29.5 minutes of play since the cheat are already counted. The 2 + 30 seconds waited
        // below bring the total past 30 minutes, which releases the lock.
        game.Stats.ActiveTimeSinceCheat = TimeSpan.FromMinutes(29.5);
        game.Persistence.PerformSave(false);

        play = play.Restart();
        play.Do("wait 2");
        var screen = play.Screen();
        // While the cheat is caught the daily timer shows dashes, and neither daily coins nor away
        // income are paid.
        Assert.Contains("DailyTimer: --", screen);
        Assert.Contains("Resources/Coins: 0", screen);
        Assert.DoesNotContain("Welcome back!", screen);
        play.Do("wait 30");
        Assert.DoesNotContain("DailyTimer: --", play.Screen());
        Assert.False(Play.Find<Game>().IsTimeCheated);
    }

    [Fact]
    public void CloudSaveGoesUpAndAnotherInstallTakesItThroughTheConflictDialog()
    {
        var first = new Play();
        // GPLogin is clicked twice with a short wait between, yet the log must show exactly one
        // sign-in.
        first.Do("wait 2", "click Menu", "click GPLogin", "wait 0.1", "click GPLogin", "wait 1");
        Assert.Contains("GPUsername: Local Player", first.Screen());
        Play.Find<Game>().NotifyCoinIncome(77);
        first.Do("click CloudSaves", "wait 1");
        // Splitting on the phrase yields one more piece than its occurrences, so 2 means it
        // appeared once.
        Assert.Equal(2, first.Log.Split("sign-in: signed in").Length);
        Assert.Contains("[PlayGames] saved game GameSave: wrote", first.Log);
        // Leaderboards, achievements and signing out each leave their own log line.
        first.Do("click Leaderboards", "click Achievements", "click GPLogin");
        Assert.Contains("[PlayGames] leaderboard YOUR_LEADERBOARD_ID: Local Player 0", first.Log);
        Assert.Contains("[PlayGames] achievements: none unlocked", first.Log);
        Assert.Contains("[PlayGames] signed out", first.Log);
        Assert.Contains("GPLogin/Text: Login", first.Screen());

        // The second install shares the first one's cloud folder, so it sees the save just
        // uploaded.
        var second = new Play(cloud: Path.Combine(first.Dir, "cloud"));
        second.Do("wait 2", "click Menu", "click GPLogin", "wait 1");
        var screen = second.Screen();
        // The fresh local game with 0 coins differs from the cloud's 77, so the conflict dialog
        // opens on sign-in.
        Assert.Contains("CloudConflict/Box/LocalSave/Coins: 0", screen);
        Assert.Contains("CloudConflict/Box/CloudSave/Coins: 77", screen);
        second.Do("click TakeCloud", "wait 1");
        Assert.Contains("Resources/Coins: 77", second.Screen());
    }

    [Fact]
    public void KeepLocalForksAndUploadsAndTheInGameCloudButtonAsksAgain()
    {
        var first = new Play();
        first.Do("wait 2", "click Menu", "click GPLogin", "wait 1", "click CloudSaves", "wait 1");
        var second = new Play(cloud: Path.Combine(first.Dir, "cloud"));
        // Cancelling closes the dialog but leaves cloud saving off until the conflict is settled.
        second.Do("wait 2", "click Menu", "click GPLogin", "wait 1", "click CloudCancel", "click CloseMenu", "wait 1");
        Assert.DoesNotContain("CloudConflict", second.Screen());
        Assert.False(Saves.CloudSave.AllowSave);

        // The in-game cloud button brings the same dialog back.
        second.Do("click CloudSave", "wait 1");
        Assert.Contains("CloudConflict/Box/Title", second.Screen());
        // These 5 coins are earned before the choice, so the upload that follows must carry them.
        Play.Find<Game>().NotifyCoinIncome(5);
        var channel = Persistence.ChannelId;
        second.Do("click KeepLocal", "wait 1");
        // Keeping local starts a new channel, so this install's saves are no longer tied to the
        // other one's.
        Assert.NotEqual(channel, Persistence.ChannelId);
        Assert.Contains("[PlayGames] saved game GameSave: wrote", second.Log);
        Assert.True(Saves.CloudSave.AllowSave);
        // The uploaded file is read straight from the shared folder and must carry the new channel
        // and the 5 coins.
        var cloud = Saves.LoadGameMeta(File.ReadAllBytes(Path.Combine(first.Dir, "cloud", "GameSave.sav")), Persistence.LoadSource.Cloud);
        Assert.Equal(Persistence.ChannelId, cloud.ChannelId);
        Assert.Equal(5, cloud.Coins);
    }

    [Fact]
    public void CloudOfThisInstallAsksOnlyWithMorePlayTime()
    {
        var play = new Play();
        play.Do("wait 16");
        var game = Play.Find<Game>();
        game.Stats.ActiveGameTime += TimeSpan.FromHours(1);
        game.Persistence.PerformSave(false);
        // The raw save with one hour more play time is kept; the hour is then taken back and saved
        // again for the second copy.
        var more = Saves.TryLoadLocalData(Persistence.GameSaveKey);
        game.Stats.ActiveGameTime -= TimeSpan.FromHours(1);
        game.Persistence.PerformSave(false);
        var same = Saves.TryLoadLocalData(Persistence.GameSaveKey);

        // Offered as cloud data with the same play time and channel, the save loads without
        // asking.
        Saves.AttemptReload(same, Persistence.LoadSource.Cloud);
        Assert.True(Saves.CloudSave.AllowSave);
        Assert.DoesNotContain("CloudConflict", play.Do("wait 0.5", "screen"));

        // With an hour more, the cloud save asks first, and cloud saving stays off until answered.
        Saves.AttemptReload(more, Persistence.LoadSource.Cloud);
        Assert.False(Saves.CloudSave.AllowSave);
        Assert.Contains("CloudConflict/Box/CloudSave/PlayTime: 1h", play.Do("wait 0.5", "screen"));
    }

    [Fact]
    public void SaveRoundTripsAndBackupsRotateAndACorruptSlotFallsBack()
    {
        var play = new Play();
        play.Do("wait 2");
        var game = Play.Find<Game>();
        game.Stages[1].Spawn(game.Stages[1].TowerTypes[1]);
        game.Stages[1].NotifySlotChanged();
        game.NotifyCoinIncome(12);
        // Renaming the task leaves the save holding an id the game does not know on load.
        game.TaskManager.Tasks[0].FileID = "gone";           // a task the next version no longer has
        game.TaskManager.Tasks[0].CompleteCount = 2;
        game.Persistence.PerformSave(false);
        var meta = Slot(0);
        // The meta read back must state the current format, the coins, this install's channel and
        // the exact play time.
        Assert.Equal(Persistence.SerialVersion, meta.SerialVersion);
        Assert.False(meta.IsCorrupt);
        Assert.Equal(12, meta.Coins);
        Assert.Equal(Persistence.ChannelId, meta.ChannelId);
        Assert.Equal(game.Stats.ActiveGameTime, meta.PlayTime);

        play = play.Restart();
        Assert.Single(Play.Find<Game>().StageMetas[1].Towers, t => t);
        Assert.Contains("Unable to find task gone", play.Log);
        // The unknown task is logged and skipped, so the real first task starts with no
        // completions.
        Assert.Equal(0, Play.Find<Game>().TaskManager.Tasks[0].CompleteCount);
        // Restarting moved the previous main save into slot 1.
        Assert.Equal(12, Slot(1).Coins);
        Play.Find<Game>().NotifyCoinIncome(8);
        Saves.PerformSave(false);
        // After another save and restart the backups shift: slot 1 holds the 20-coin save and slot
        // 2 the 12-coin one.
        play = play.Restart();
        Assert.Equal(20, Slot(1).Coins);
        Assert.Equal(12, Slot(2).Coins);

        // A few bytes that do not form a readable save.
        PlayerPrefs.SetString(Persistence.GameSaveKey, Convert.ToBase64String(new byte[] { 15, 0, 0, 0, 1, 2 }));
        play = play.Restart();
        Assert.Contains("[Analytics] loaderror", play.Log);
        // Loading falls back to backup slot 1, whose 20 coins then show.
        Assert.Contains("Using fallback save: GAME_Save1", play.Log);
        Assert.Contains("Resources/Coins: 20", play.Screen());

        // A save of an older version with fewer stages: the stages it lacks start empty.
        game = Play.Find<Game>();
        // Dropping the third stage's meta makes the save look like an older one written with two
        // stages.
        game.StageMetas = game.StageMetas[..2];
        Saves.PerformSave(false);
        play = play.Restart();
        game = Play.Find<Game>();
        game.Stages[2].Spawn(game.Stages[2].TowerTypes[1]);
        game.Stages[2].NotifySlotChanged();
        // The missing stage loads empty and still accepts a new tower.
        Assert.Single(game.StageMetas[2].Towers, t => t);
    }

    [Fact]
    public void ASaveOfANewerVersionIsRefused()
    {
        var play = new Play();
        play.Do("wait 2");
        Play.Find<Game>().NotifyCoinIncome(9);
        WriteSlot0(Persistence.SerialVersion);
        // The current-version save is kept so it can be restored after the refusal.
        var current = PlayerPrefs.GetString(Persistence.GameSaveKey);
        // Overwrites slot 0 with the same game marked one version ahead.
        WriteSlot0(Persistence.SerialVersion + 1);

        play = play.Restart();
        Assert.Contains("[Analytics] LocalSaveError {game_version=15, save_version=16}", play.Log);
        // The newer save is not loaded, and the game starts fresh with no coins.
        Assert.Contains("Resources/Coins: 0", play.Screen());
        // Putting the current-version save back loads its 9 coins, so the refusal depended on the
        // version alone.
        PlayerPrefs.SetString(Persistence.GameSaveKey, current);
        play = play.Restart();
        Assert.Contains("Resources/Coins: 9", play.Screen());
    }
}
