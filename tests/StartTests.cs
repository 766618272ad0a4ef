/*
 * A fresh session, after two seconds, shows 1000 biomass, 0 coins and the tutorial welcome, and
 * logs no exception.
 */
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
}
