using UnityEngine;

public class CameraActions : MonoBehaviour, IInteractionUpdate, IInteractionEnd, IInteractionCancel
{
	public UIGEarth GameUI;

	public Game Game { get { return GameUI.Game; } }
	public Stage Stage { get { return Game.Stage; } }

	public void UpdateInteraction(Performance performance)
	{
		// Zoom stage
		float d = performance.AverageDistance;
		float o = performance.OldAverageDistance;
		// Zero distances are skipped, which avoids dividing by zero. A spread going from 200 to
		// 220 scales the stage by 1.1.
		if (d != 0 && o != 0)
		{
			this.Game.ScaleStage(d / o);
		}

		// Do CameraDraggable independently, not as an exlusive FSM state.
		CameraDraggable dr = Stage.Camera.WorldDrag;
		if (dr != null && dr.isActiveAndEnabled)
		{
			dr.UpdateInteraction(performance);
		}
	}

	public void CancelInteraction(Performance performance)
	{
		// Do CameraDraggable independently, not as an exlusive FSM state.
		CameraDraggable dr = Stage.Camera.WorldDrag;
		if (dr != null && dr.isActiveAndEnabled)
		{
			dr.CancelInteraction(performance);
		}
		// Stage lerp is re-enabled on both cancel and end.
		this.Game.SetStageIdLerpEnable(true);
	}

	public void EndInteraction(Performance performance)
	{
		// Do CameraDraggable independently, not as an exlusive FSM state.
		CameraDraggable dr = Stage.Camera.WorldDrag;
		if (dr != null && dr.isActiveAndEnabled)
		{
			dr.EndInteraction(performance);
		}

		// Presses shorter than 0.5 s pass 0.003, longer ones 0.5.
		this.Game.DeltaStage(performance.TimeDown < 0.5f ? 0.003f : 0.5f);
		this.Game.SetStageIdLerpEnable(true);
	}
}
