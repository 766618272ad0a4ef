using System;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// The start: does the host's part. Hands the stand-in engine the build's scene list, loads scene 0 and runs
/// frames as device commands come in on standard input (see README.md).
/// </summary>
public static class Program
{
    /// <summary>The build's scene list: name and the project's method that creates the scene's objects.</summary>
    public static readonly (string name, Action create)[] Scenes =
    {
        ("Main", MainScene.Create),
        ("EarthGlobe", EarthGlobeScene.Create),
        ("MenuScene", MenuScene.Create),
        ("DVLMode", DVLModeScene.Create),
        ("BlackHoleData", BlackHoleDataScene.Create),
        ("AlienHomeWorld", AlienHomeWorldScene.Create),
    };

    public static void Start()
    {
        Engine.Reset();
        SceneManager.SetBuildScenes(Scenes);
        SceneManager.LoadScene(0);
        Engine.Frame();
    }

    public static int Main()
    {
        Start();
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            if (!Device.Execute(line, Console.Out))
                break;
        }
        return 0;
    }
}
