/*
 * Opens and closes the stats tab, opens the menu with the back key, then presses each menu link
 * and checks the log for the URL, Android call or quit that each one records.
 */
using Xunit;

public class NavigationTests
{
    [Fact]
    public void TabsOpenAndCloseTheBackKeyOpensTheMenuAndItsLinksReachOut()
    {
        var play = new Play();
        play.Do("wait 2", "click Stats", "wait 1");
        Assert.Contains("CommandHub/", play.Screen());
        play.Do("click CloseStats", "wait 1");
        Assert.DoesNotContain("CommandHub/", play.Screen());

        // Back with nothing open opens the menu.
        play.Do("key Escape", "wait 1");
        Assert.Contains("MenuPage/", play.Screen());
        // The menu stays open through all seven presses; it is closed only by the CloseMenu click
        // after them.
        play.Do("click MoreGames", "click Facebook", "click Twitter", "click StudioSite", "click Share", "click Minimise", "click Quit");
        Assert.Contains("[URL] market://search", play.Log);
        Assert.Contains("[URL] https://www.facebook.com/", play.Log);
        Assert.Contains("[URL] https://twitter.com/", play.Log);
        Assert.Contains("[URL] https://studio.example/", play.Log);
        Assert.Contains("\"startActivity\"", play.Log);
        Assert.Contains("\"moveTaskToBack\", True", play.Log);
        Assert.Contains("[Application] Quit", play.Log);
        play.Do("click CloseMenu", "wait 3");
        Assert.DoesNotContain("MenuPage/", play.Screen());
        Assert.DoesNotContain("[Exception]", play.Log);
    }
}
