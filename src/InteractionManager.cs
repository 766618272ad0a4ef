using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Reads the touches and hands each press, as a Performance, to one handler at a time. Handlers are
/// tried in array order; one is skipped while disabled or while its IsInteractionValid is false.
/// The handler holding the press gets Begin on the down frame, Update every later frame, and End
/// when the last finger lifts (Cancel if the touch was cancelled). A handler that calls Defer is
/// cancelled and the press goes on to the next handler, which gets Begin and, in the same frame,
/// Update. A press begins only on the game page with no dialog box showing.
/// </summary>
public class InteractionManager : MonoBehaviour
{
	public MonoBehaviour[] Handlers;
	public UIGame GameUI;

	private Performance performance;
	private int current = -1;
	private readonly List<Vector2> points = new List<Vector2>();

	public void Update()
	{
		points.Clear();
		bool began = false, cancelled = false;
		for (int i = 0; i < Input.touchCount; i++)
		{
			Touch touch = Input.GetTouch(i);
			if (touch.phase == TouchPhase.Ended)
				continue;
			if (touch.phase == TouchPhase.Canceled)
			{
				cancelled = true;
				continue;
			}
			began |= touch.phase == TouchPhase.Began;
			points.Add(touch.position);
		}

		if (performance == null)
		{
			// A press refused on its down frame stays refused until every finger lifts. Destroyed
			// boxes are pruned first, so they do not count as showing.
			if (began)
			{
				DialogBox.PruneDLGBoxes();
				if (!DialogBox.IsAnyVisible && GameUI.IsActive)
				{
					performance = new Performance(points);
					HandOn();
				}
			}
			return;
		}

		if (points.Count == 0)
		{
			MonoBehaviour handler = current >= 0 ? Handlers[current] : null;
			Performance ended = performance;
			performance = null;
			current = -1;
			if (handler != null)
			{
				if (cancelled)
					Cancel(handler, ended);
				else if (handler is IInteractionEnd)
					((IInteractionEnd)handler).EndInteraction(ended);
			}
			return;
		}

		performance.Update(points);
		while (current >= 0)
		{
			MonoBehaviour handler = Handlers[current];
			if (handler is IInteractionUpdate)
				((IInteractionUpdate)handler).UpdateInteraction(performance);
			if (!performance.IsDeferred)
				break;
			Cancel(handler, performance);
			HandOn();
		}
	}

	/// <summary>
	/// Gives the press to the first willing handler after the current one. With none left, the
	/// press goes unhandled until it ends.
	/// </summary>
	private void HandOn()
	{
		for (int i = current + 1; i < Handlers.Length; i++)
		{
			MonoBehaviour handler = Handlers[i];
			if (handler == null || !handler.isActiveAndEnabled)
				continue;
			if (handler is IInteractionValid && !((IInteractionValid)handler).IsInteractionValid)
				continue;

			current = i;
			performance.Defer(false);
			if (handler is IInteractionBegin)
				((IInteractionBegin)handler).BeginInteraction(performance);
			if (!performance.IsDeferred)
				return;
			Cancel(handler, performance);
		}
		current = -1;
	}

	private static void Cancel(MonoBehaviour handler, Performance performance)
	{
		if (handler is IInteractionCancel)
			((IInteractionCancel)handler).CancelInteraction(performance);
	}
}
