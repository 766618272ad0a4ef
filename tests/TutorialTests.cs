using System;
using System.Linq;
using Xunit;

public class TutorialTests
{
    // Where stage 0's slot 4 (the forced first pod) and slot 7 (the first bought turret) show.
    const string Slot4 = "297 845", Slot7 = "820 432";

    /// <summary>
    /// A fresh start up to the store step: welcome skipped by a tap, the forced pod opened, the
    /// biomass line skipped; the store button is then revealed.
    /// </summary>
    static void ToStore(Play play)
    {
        play.Do("wait 1", "click SpeechText", "wait 3", "touch " + Slot4, "wait 3", "click SpeechText", "wait 1");
    }

    /// <summary>Taps through the speeches until the screen shows the text; returns that screen.</summary>
    static string TapUntil(Play play, string text)
    {
        for (int i = 0; i < 300; i++)
        {
            var screen = play.Screen();
            if (screen.Contains(text))
                return screen;
            play.Do("click SpeechText", "wait 0.2");
        }
        Assert.Fail("Never shown: " + text);
        return null;
    }

    /// <summary>
    /// Raises the tower level through the game's merges: the tower of each next type fused, as the auto-merge
    /// does, with a new one of its type (past the last type, two of the last grow the black hole).
    /// </summary>
    static void MergeUpTo(int level)
    {
        var game = Game.Instance;
        for (int id = game.Stats.GameTowerLevel; id < level; id++)
        {
            var type = game.GetTowerType(Math.Min(id, 17));
            var stage = game.Stages.First(s => s.TowerTypes.Contains(type));
            var tower = stage.Towers.FirstOrDefault(t => t.Type == type) ?? stage.Spawn(type);
            var other = stage.Spawn(type);
            stage.GetSlotForTower(other).Unbind(other);
            stage.Merge(tower, other);
        }
    }

    [Fact]
    public void EarlyStepsRunInOrderAsThePlayerActs()
    {
        var play = new Play();
        Assert.Contains("Welcome to the front line", play.Do("wait 1", "screen"));
        Assert.Contains("click: Store is inactive", play.Do("click Store"));

        // A tap on the dialog skips the welcome; the forced pod waits in slot 4.
        var screen = play.Do("click SpeechText", "wait 3", "screen");
        Assert.Contains("tap the drop pod to open it", screen);
        Assert.Contains("Pod @ " + Slot4.Replace(' ', ','), screen);

        screen = play.Do("touch " + Slot4, "wait 3", "screen");
        Assert.Contains("Destroying invaders will earn us biomass.", screen);
        Assert.Contains("Barrel @ " + Slot4.Replace(' ', ','), screen);

        // The store button is revealed and the purchase is asked for; the turret goes to slot 7.
        screen = play.Do("click SpeechText", "wait 1", "screen");
        Assert.Contains("Navigation/Store/Text: Turrets", screen);
        var tutorial = Play.Find<Tutorial>();
        Assert.Equal(new UnityEngine.Component[] { tutorial.StoreButton }, tutorial.GetHand().Targets);
        Assert.Contains("We can use this biomass to manufacture turrets.", play.Do("click Store", "wait 1", "screen"));
        Assert.Contains("Barrel @ " + Slot4.Replace(' ', ',') + " " + Slot7.Replace(' ', ','), play.Do("click BuyBio", "wait 1", "screen"));

        Assert.Contains("Try dragging these two towers together", play.Do("click CloseStore", "wait 1", "screen"));
        screen = play.Do("touch " + Slot7 + " " + Slot4 + " 0.5", "wait 6", "screen");
        Assert.Contains("Two identical towers will fuse into a more powerful one.", screen);

        screen = play.Do("click SpeechText", "wait 1", "click Upgrades", "wait 1", "screen");
        Assert.Contains("Drop pods are ready!", screen);
        screen = play.Do("click BuyTowerDropIn", "wait 4", "screen");
        Assert.Contains("Low level towers will now fall onto any spare platforms.", screen);
        Assert.Contains("Pod @ ", play.Do("click SpeechText", "wait 10", "screen"));
        Assert.DoesNotContain("[Exception]", play.Log);
    }

    [Fact]
    public void StepReachedSurvivesARestartAndTheSoftResetStartsItOver()
    {
        var play = new Play();
        ToStore(play);
        // The autosave comes after a minute of play.
        play.Do("wait 61");

        var again = play.Restart();
        var screen = again.Do("wait 2", "screen");
        Assert.DoesNotContain("Welcome to the front line", screen);
        Assert.Contains("Navigation/Store/Text: Turrets", screen);

        screen = again.Do("click Menu", "wait 1", "click FactoryReset", "wait 1", "screen");
        Assert.Contains("Welcome to the front line", screen);
        Assert.Contains("click: Store is inactive", again.Do("click Store"));
    }

    [Fact]
    public void OnlyTheWelcomeGivesUpWithoutATapOtherSpeechesWaitForOne()
    {
        var play = new Play();
        Assert.Contains("tap the drop pod to open it", play.Do("wait 12", "screen"));
        var screen = play.Do("touch " + Slot4, "wait 12", "screen");
        Assert.Contains("Destroying invaders will earn us biomass.", screen);
        Assert.Contains("TapCue: Tap to continue", screen);
        Assert.DoesNotContain("Navigation/Store", screen);
    }

    /// <summary>A fresh start taken up to the banner-ads prompt, at level 9.</summary>
    static Play ToBannerPrompt()
    {
        var play = new Play();
        ToStore(play);
        // The early steps as the player takes them; then the first automatic pod (slot 7) is opened.
        play.Do("click Store", "wait 1", "click BuyBio", "wait 1", "click CloseStore", "wait 1", "touch " + Slot7 + " " + Slot4 + " 0.5",
            "wait 6", "click SpeechText", "wait 1", "click Upgrades", "wait 1", "click BuyTowerDropIn", "wait 4", "click SpeechText", "wait 10",
            "touch " + Slot7, "wait 2");

        // Level 7 on Orbit with a level 6 tower beside it: the rank-up, the stage buttons, then the starter pack.
        MergeUpTo(7);
        var orbit = Game.Instance.Stages[1];
        orbit.Spawn(orbit.TowerTypes[0]);
        TapUntil(play, "Command have promoted you to Major!");
        TapUntil(play, "Don't forget to check back at ground zero");
        play.Do("click SpeechText", "wait 1", "click PrevStage", "wait 1", "click NextStage", "wait 1");
        Assert.Contains("StarterPack/Box/Content/StarterTitle/Text: Starter pack", TapUntil(play, "StarterPackBuy"));
        play.Do("click StarterPackClose", "wait 1");
        MergeUpTo(9);
        TapUntil(play, "Enable banner ads in settings for a 20% boost!");
        return play;
    }

    [Fact]
    public void LaterStepsRunInOrderAsTheLevelsRise()
    {
        // Level 9: the banner-ads prompt opens the settings and holds until the banner is turned on.
        var play = ToBannerPrompt();
        play.Do("click Confirm", "wait 1", "click BannerAds", "wait 1", "click CloseSettings", "click CloseMenu", "wait 1");
        Assert.Contains("Settings ended", play.Log);

        // Past level 12 the battle report (the review) is asked for; level 18 makes the black hole.
        MergeUpTo(18);
        TapUntil(play, "Congratulations! You've been promoted to Colonel!");
        TapUntil(play, "Command wants a battle report.");
        TapUntil(play, "ReviewRequest/Box/Title: Battle report");
        play.Do("click ReviewYes");
        TapUntil(play, "What a glowing endorsement!");
        Assert.Contains("[URL] market://details", play.Log);
        TapUntil(play, "A controlled black hole, thanks to our newly promoted General!");

        // At its full level 21 the singularity is re-created; the restart steps follow.
        MergeUpTo(21);
        TapUntil(play, "Only one way to find out right General?");
        play.Do("click SpeechText", "wait 1", "click Recreate", "wait 1", "click RecreateYes", "wait 1");
        TapUntil(play, "What the hell just happened?");
        TapUntil(play, "All biomass production is now 10% faster!");
        Assert.DoesNotContain("[Exception]", play.Log);
    }

    [Fact]
    public void TheBannerPromptCancelledAndTheReviewDeclined_TheTutorialGoesOn()
    {
        var play = ToBannerPrompt();
        play.Do("click Cancel", "wait 1");
        MergeUpTo(18);
        TapUntil(play, "Command wants a battle report.");
        TapUntil(play, "ReviewRequest/Box/Title: Battle report");
        play.Do("click ReviewNo");
        TapUntil(play, "The report can wait!");
        Assert.DoesNotContain("[URL]", play.Log);
        Assert.DoesNotContain("[Exception]", play.Log);
    }
}
