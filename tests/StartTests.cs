using Xunit;

public class StartTests
{
    [Fact]
    public void FirstRunStartsFreshAndTheTutorialWelcomes()
    {
        var play = new Play();
        play.Do("wait 2");
        var screen = play.Screen();
        Assert.Contains("Resources/BioMass: 1000", screen);
        Assert.Contains("Resources/Coins: 0", screen);
        Assert.Contains("Welcome to the front line", screen);
        Assert.DoesNotContain("[Exception]", play.Log);
    }

    [Fact]
    public void StartedAgainOnTheSameSaveTheGameGoesOn()
    {
        var play = new Play();
        // Open the first drop pod, let the turret earn, and play past the one-minute autosave.
        play.Do("wait 5", "click Speech", "wait 1.2", "touch 297 845", "wait 65");
        Assert.Contains("Base @", play.Screen());

        var again = play.Restart();
        again.Do("wait 2");
        var screen = again.Screen();
        Assert.Contains("Base @", screen);
        Assert.DoesNotContain("Resources/BioMass: 1000", screen);
        Assert.DoesNotContain("Welcome to the front line", screen);
        Assert.DoesNotContain("[Exception]", again.Log);
    }
}
