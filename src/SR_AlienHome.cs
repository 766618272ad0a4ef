/*
 * Gives static access to the root of the additively loaded scene named by SceneName. Callers poll
 * Require until it returns true, and RequireStage then yields that root's AlienStage.
 */
using UnityEngine;

public class SR_AlienHome : SceneRoot<SR_AlienHome>
{
    public const string SceneName = "AlienHomeWorld";
    public AlienStage Stage;

    static bool attemptedLoad = false;

    public static bool Require()
    {
        return SR_AlienHome.Require(SceneName, ref attemptedLoad);
    }

    public static AlienStage RequireStage()
    {
        if (!SR_AlienHome.Require())
            return null;

        var instance = SR_AlienHome.GetInstance();
        return instance.Stage;
    }

    public static SR_AlienHome GetInstance()
    {
        return SR_AlienHome.GetInstance(SceneName);
    }
}
