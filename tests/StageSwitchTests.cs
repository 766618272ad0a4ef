/*
 * Each test drives a new Play session with scripted commands (waits, clicks, pinches) and checks
 * the screen text it returns. The first test spawns a turret on Orbit to unlock it, then switches
 * stage by buttons and pinches. The second checks that moves stop at the unlocked ends. The third
 * checks how a camera shift fades in and out.
 */
using Xunit;

public class StageSwitchTests
{
    [Fact]
    public void NextPreviousAndPinchSwitchTheStageAndTheCameraFollows()
    {
        var play = new Play();
        play.Do("wait 2");
        var game = Play.Find<Game>();
        // A turret on Orbit unlocks that stage.
        game.Stages[1].Spawn(game.Stages[1].TowerTypes[0]);
        play.Do("wait 0.1", "click NextStage", "wait 0.2");
        // Only 0.2 s after the click the soft stage id lies strictly between 0 and 1, so the
        // switch is a gradual move and not a jump.
        Assert.InRange(game.GetStageSoftId(), 0.1f, 0.9f);
        play.Do("wait 1");
        var screen = play.Screen();
        Assert.Contains("StageName: Orbit", screen);
        Assert.Contains("Base @", screen);
        Assert.Contains("PrevStage/Text", screen);
        Assert.DoesNotContain("NextStage/Text", screen);

        play.Do("click PrevStage", "wait 1");
        Assert.Contains("StageName: Earth", play.Screen());
        play.Do("pinch 540 960 600 200 0.5", "wait 1");
        Assert.Contains("StageName: Orbit", play.Screen());
        play.Do("pinch 540 960 200 600 0.5", "wait 1");
        Assert.Contains("StageName: Earth", play.Screen());
    }

    [Fact]
    public void NoStageChangeGoesPastTheFirstOrTheLastUnlockedStage()
    {
        var play = new Play();
        play.Do("wait 2");
        // With only Earth unlocked, both stage buttons are inactive and the clicks report that
        // instead of acting.
        Assert.Contains("NextStage is inactive", play.Do("click NextStage"));
        Assert.Contains("PrevStage is inactive", play.Do("click PrevStage"));
        play.Do("pinch 540 960 600 200 0.5", "wait 1", "pinch 540 960 200 600 0.5", "wait 1");
        Assert.Contains("StageName: Earth", play.Screen());
        Assert.Equal(0f, Play.Find<Game>().GetStageSoftId());
    }

    [Fact]
    public void ACameraShiftEndedAfterItsFadeInFadesOutFromItsFullWeight()
    {
        var play = new Play();
        play.Do("wait 2");
        var cams = Scene.Instance.CameraManager;
        var rest = cams.MainCamera.transform.position.y;
        var shift = cams.BeginModification(UnityEngine.Vector3.up, UnityEngine.Quaternion.identity, 0.5f, float.MaxValue);
        play.Do("wait 0.6");
        Assert.Equal(rest + 1, cams.MainCamera.transform.position.y, 3);
        // Ending the shift 0.1 s later leaves the offset between 0.9 and 1 unit, so the fade-out
        // starts from the full weight reached after the fade-in.
        cams.EndModification(ref shift, 1);
        play.Do("wait 0.1");
        Assert.InRange(cams.MainCamera.transform.position.y - rest, 0.9f, 1f);
    }
}
