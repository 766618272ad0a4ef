/*
 * A touch handler that is valid only while the black hole stage is the game's current stage. A tap
 * spawns a planet once the last spawn is older than MinSpawnInterval, and a second finger defers
 * the gesture.
 */
using System;
using UnityEngine;

public class BlackHoleTap : MonoBehaviour, IInteractionValid, IInteractionBegin, IInteractionUpdate, IInteractionEnd
{
    public UIGEarth GameUI;
    public StageBlackHole BlackHoleStage;
    public float MinSpawnInterval = 2;

    public bool IsInteractionValid {
        get {
            return BlackHoleStage == GameUI.Game.Stage;
        }
    }

    public void BeginInteraction(Performance performance)
    {
        if (BlackHoleStage.BlackHole.TimeSinceSpawn > MinSpawnInterval) {
            // The x offset is random in -1..1 and y is -1, and the vector is normalized to length
            // 3.5. So the planet starts 3.5 units out, at most 45° either side of straight down:
            // x=0 gives (0,-3.5) and x=1 gives about (2.47,-2.47).
            BlackHoleStage.BlackHole.SpawnPlanet(new Vector2(UnityEngine.Random.Range(-1f, 1f), -1).normalized * 3.5f);
        }
    }

	public void UpdateInteraction(Performance performance)
	{
		if (performance.TouchCount > 1)
		{
			// Defer from camera actions when more than one.
			performance.Defer(true);
			return;
		}
	}

    public void EndInteraction(Performance performance)
    {
    }
}
