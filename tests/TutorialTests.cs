using Xunit;

public class TutorialTests
{
    // Where stage 0's slot 4 (the forced first pod) and slot 7 (the first bought turret) show.
    const string Slot4 = "297 845", Slot7 = "806 583";

    /// <summary>
    /// A fresh start up to the store step: welcome skipped by a tap, the forced pod opened, the
    /// biomass line skipped; the store button is then revealed.
    /// </summary>
    static void ToStore(Play play)
    {
        play.Do("wait 1", "click SpeechText", "wait 3", "touch " + Slot4, "wait 3", "click SpeechText", "wait 1");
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
}
