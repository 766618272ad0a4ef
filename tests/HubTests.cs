/*
 * Drives the command hub, the developer panel, the language and the notification setting through
 * device commands on a fresh Play each, checking printed screen text, the log and live game
 * objects. Missions are followed through three signs: the claimable count, the dismissed count and
 * the hub's notification icon. The language test changes the process-wide UI culture and
 * MultiLang.RegionId before each start, and puts both back in a finally block.
 */
using System.Globalization;
using Xunit;

public class HubTests
{
    [Fact]
    public void CommandHubShowsStatsTowersAndAMissionIsClaimed()
    {
        var play = new Play();
        // The review from the menu completes the review mission; the closed tab shows a badge
        // (badges are refreshed every 70 frames).
        play.Do("wait 1", "click Menu", "wait 1", "click Review", "click CloseMenu", "wait 3");
        var hub = Play.Find<Game>().CommandHub;
        Assert.True(hub.ICO_Notification.gameObject.activeInHierarchy);

        // 1.6 days is 38.4 hours: one day plus 14.4 hours, and 0.4 of an hour is 24 minutes, so
        // Stat2 must read "1d 14h 24m".
        Play.Find<Game>().Stats.FastestRoundRestart = System.TimeSpan.FromDays(1.6);
        var screen = play.Do("click Stats", "wait 1", "screen");
        Assert.Contains("CommandHub/Stat1/Label: Merges", screen);
        Assert.Contains("CommandHub/Stat1/Value: 0", screen);
        Assert.Contains("CommandHub/Stat2/Value: 1d 14h 24m", screen);
        Assert.Contains("MissionReview/Text: CLAIM", screen);
        Assert.Contains("MissionFacebook/Text: LIKE", screen);
        // The check reads what the click command prints, not the screen: a button that cannot be
        // pressed makes the command report it instead of clicking.
        Assert.Contains("click: Missions is not interactable", play.Do("click Missions"));

        // Claiming the review mission pays 5 coins onto the 0 shown before and removes its row
        // from the list.
        screen = play.Do("click MissionReview", "wait 2", "screen");
        Assert.Contains("Resources/Coins: 5", screen);
        Assert.DoesNotContain("MissionReview", screen);

        screen = play.Do("click TowerList", "wait 1", "screen");
        Assert.Contains("TowerListItems/StatsRow(Clone)/Title: Turret 1", screen);
        Assert.Contains("StatsRow(Clone)/PurchasedCount: 0 purchased", screen);
        play.Do("click TabClose", "wait 1");
        // With the only claimable mission claimed, nothing is left to raise the badge once the tab
        // closes.
        Assert.False(hub.ICO_Notification.gameObject.activeInHierarchy);
    }

    [Fact]
    public void DeveloperModeCodeShowsThePanelAndItsButtonsWork()
    {
        var play = new Play();
        // The code field of the settings shows after the secret pattern of toggle taps.
        play.Do("wait 1", "click Menu", "wait 1", "click Settings",
            "click ScreenShake", "click Notifications", "click BannerAds", "click Notifications", "click BannerAds",
            "click Notifications", "click ScreenShake", "click ScreenShake", "click ScreenShake");
        // A wrong code leaves the panel hidden; only the code typed next shows it.
        Assert.DoesNotContain("DVLMode", play.Do("type SettingsCode DVLMX", "wait 1", "screen"));
        play.Do("type SettingsCode DVLMD", "click CloseSettings", "click CloseMenu", "wait 1");
        Assert.Contains("DVLMode/DVL_LevelUp/Text: Level up", play.Screen());

        // Each press adds twice the value plus the step: coins 0 -> 1 -> 4, biomass 1000 -> 4000.
        var screen = play.Do("click DVL_Coin", "click DVL_Coin", "click DVL_Bio", "wait 1", "screen");
        Assert.Contains("Resources/Coins: 4", screen);
        Assert.Contains("Resources/BioMass: 4000", screen);
        // The cast throws if the fourth stage is of another type, which would fail the test here
        // rather than at the level check.
        var blackHole = (StageBlackHole)Play.Find<Game>().Stages[3];
        play.Do("click DVL_LevelUp");
        Assert.Equal(1, blackHole.Level);
    }

    [Fact]
    public void StageNamesAndCountLabelsShowInTheSystemLanguage()
    {
        var culture = CultureInfo.CurrentUICulture;
        try
        {
            // Each entry holds a culture name, the expected name of the first stage and the
            // expected count label; the Swedish run expects the English texts.
            foreach (var (lang, stage, count) in new[] { ("de-DE", "Erde", "0 gekauft"), ("sv-SE", "Earth", "0 purchased") })
            {
                CultureInfo.CurrentUICulture = new CultureInfo(lang);
                MultiLang.RegionId = -1;
                var play = new Play();
                Assert.Contains("StageName: " + stage, play.Do("wait 1", "screen"));
                Assert.Contains("PurchasedCount: " + count, play.Do("click SpeechText", "click Stats", "wait 1", "click TowerList", "wait 1", "screen"));
            }
        }
        finally
        {
            // Restoring in finally keeps a failed assertion from leaving German or Swedish in
            // place for later tests, which share this process since parallel runs are turned off.
            CultureInfo.CurrentUICulture = culture;
            MultiLang.RegionId = -1;
        }
    }

    [Fact]
    public void NotificationsSettingIsStoredAndTurningItOffClearsThem()
    {
        var play = new Play();
        play.Do("wait 1", "click Menu", "wait 1", "click Settings", "click Notifications", "wait 1");
        // Turning notifications off must cancel the scheduled notification with id 4 through the
        // Android call the log records.
        Assert.Contains("[Android] com.alvelin.unity.unitynotifications.UnityNotificationManager.CallStatic(\"CancelNotification\", 4)", play.Log);
        Assert.False(Play.Find<Settings>().GetNotifications());

        // Restart reuses the save folder, so the false value here can only come from the stored
        // setting.
        var again = play.Restart();
        Assert.False(Play.Find<Settings>().GetNotifications());
        again.Do("wait 1", "click Menu", "wait 1", "click Settings", "click Notifications", "wait 1");
        Assert.True(Play.Find<Settings>().GetNotifications());
        Assert.Contains("[Analytics] setting {type=notificationa, value=True}", again.Log);
    }

    [Fact]
    public void AMissionDoneIsDismissedWhenTheHubClosesAndStaysHiddenOnceClaimed()
    {
        var play = new Play();
        play.Do("wait 1", "click SpeechText");
        var hub = Play.Find<Game>().CommandHub;
        // One more completion makes the Facebook mission claimable without leaving the game.
        Play.Find<Game>().FacebookTask.CompleteCount++;
        Assert.Equal(1, hub.TabMissions.GetClaimableCount());

        // Seen once, the mission no longer raises the badge, though it is still to be claimed.
        play.Do("click Stats", "wait 1", "click TabClose", "wait 3");
        // Closing the hub after the mission was seen counts it as dismissed, which is what keeps
        // the badge off.
        Assert.Equal(1, hub.TabMissions.DismissedClaimables);
        Assert.False(hub.ICO_Notification.gameObject.activeInHierarchy);

        // Claim, close, reopen: the claimed row must not come back, and the Twitter mission is
        // still offered.
        var screen = play.Do("click Stats", "wait 1", "click MissionFacebook", "wait 1", "click TabClose", "wait 1", "click Stats", "wait 1", "screen");
        Assert.DoesNotContain("MissionFacebook", screen);
        Assert.Contains("MissionTwitter/Text: FOLLOW", screen);
        Assert.Equal(0, hub.TabMissions.GetClaimableCount());
    }
}
