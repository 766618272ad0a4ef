using UnityEngine;
using Xunit;

/// <summary>The UI framework and input rules the jobs rest on, through the real main scene.</summary>
public class FrameworkTests
{
    [Fact]
    public void BackClosesTheTopmostThingAndOnTheStartPageOpensTheMenu()
    {
        var play = new Play();
        // A tab goes back to the game page, not to the menu.
        Assert.Contains("CommandHub/CloseStats", play.Do("wait 2", "click Stats", "wait 1", "screen"));
        var s = play.Do("key Escape", "wait 1", "screen");
        Assert.DoesNotContain("CommandHub", s);
        Assert.DoesNotContain("MenuPage", s);

        // The start page opens the menu; a second back within 0.3 s minimises and leaves the menu.
        play.Do("key Escape", "key Escape", "wait 1");
        Assert.Contains("moveTaskToBack", play.Log);

        // A dialog closes first, then the menu's settings panel, then the menu.
        Assert.Contains("Reset game?", play.Do("click Settings", "click ResetGame", "wait 1", "screen"));
        s = play.Do("key Escape", "wait 1", "screen");
        Assert.DoesNotContain("Reset game?", s);
        Assert.Contains("SettingsPanel", s);
        s = play.Do("key Escape", "wait 1", "screen");
        Assert.DoesNotContain("SettingsPanel", s);
        Assert.Contains("MenuPage", s);
        s = play.Do("key Escape", "wait 1", "screen");
        Assert.DoesNotContain("MenuPage", s);
        Assert.Contains("StageName: Earth", s);
        Assert.DoesNotContain("[Exception]", play.Log);
    }

    [Fact]
    public void AConfirmShownAgainAnswersTheEarlierCallerAndOnceClosedLetsTheGameBeTouched()
    {
        var play = new Play();
        play.Do("wait 1");
        var box = Play.Find<Game>().Tutorial.DLG_ConfirmGeneric;
        bool? first = null, second = null;
        box.Show(r => first = r);
        box.Show(r => second = r);
        Assert.False(first);
        play.Do("click Confirm", "wait 1");
        Assert.True(second);

        // Closed, the box holds back no touch: the tutorial's first pod opens on a tap.
        Assert.Contains("Barrel @ 297,845", play.Do("click SpeechText", "wait 3", "touch 297 845", "wait 3", "screen"));
    }

    [Fact]
    public void TwoFingersOnATowerAreDeferredByTheDragToTheCamerasPinch()
    {
        var play = new Play();
        var game = Play.Find<Game>();
        play.Do("wait 2");
        var tower = game.Stages[0].Spawn();
        game.Stages[1].Spawn();
        play.Do("wait 1");
        var at = Camera.main.WorldToScreenPoint(tower.transform.position);

        // The drag takes the press (a tower is under it), then hands it on once it sees two fingers.
        var s = play.Do($"pinch {(int)at.x} {(int)at.y} 600 100 1", "wait 2", "screen");
        Assert.Contains("StageName: Orbit", s);
        Assert.DoesNotContain("[Exception]", play.Log);
    }
}
