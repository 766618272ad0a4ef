using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One press, from the first finger down to the last finger up, as the interaction handlers see it.
/// Positions are screen pixels: with several fingers, the centre of them. A change in the number of
/// fingers restarts the frame-to-frame values, so the centre jumping to a new finger set is neither
/// a drag nor a pinch.
/// </summary>
public class Performance
{
	public Vector2 ClickPosition { get; private set; }
	public Vector2 OldPosition { get; private set; }
	public Vector2 CurrentPosition { get; private set; }

	/// <summary>
	/// Pixels moved since the press began, summed frame by frame.
	/// </summary>
	public float TotalDrag { get; private set; }

	public int TouchCount { get; private set; }

	/// <summary>
	/// Mean distance of the fingers from their centre: 0 with one finger, and 0 for the old value in
	/// a frame where the number of fingers changed.
	/// </summary>
	public float AverageDistance { get; private set; }
	public float OldAverageDistance { get; private set; }

	public float TimeDown { get { return Time.time - downTime; } }

	public bool IsDeferred { get; private set; }

	private readonly float downTime;

	public Performance(List<Vector2> points)
	{
		downTime = Time.time;
		Measure(points, out Vector2 centre, out float spread);
		ClickPosition = OldPosition = CurrentPosition = centre;
		AverageDistance = spread;
		TouchCount = points.Count;
	}

	/// <summary>
	/// The handler holding the press gives it up, and the dispatcher hands it to the next one.
	/// </summary>
	public void Defer(bool defer)
	{
		IsDeferred = defer;
	}

	/// <summary>
	/// The screens here sense no force, and report a press at the full pressure of 1 out of 1.
	/// </summary>
	public float GetPressure(out float maxPressure)
	{
		maxPressure = 1f;
		return 1f;
	}

	public void Update(List<Vector2> points)
	{
		Measure(points, out Vector2 centre, out float spread);
		if (points.Count == TouchCount)
		{
			OldPosition = CurrentPosition;
			OldAverageDistance = AverageDistance;
		}
		else
		{
			OldPosition = centre;
			OldAverageDistance = 0;
		}
		CurrentPosition = centre;
		AverageDistance = spread;
		TouchCount = points.Count;
		TotalDrag += (CurrentPosition - OldPosition).magnitude;
	}

	private static void Measure(List<Vector2> points, out Vector2 centre, out float spread)
	{
		centre = Vector2.zero;
		for (int i = 0; i < points.Count; i++)
			centre += points[i];
		centre /= points.Count;

		spread = 0;
		if (points.Count > 1)
		{
			for (int i = 0; i < points.Count; i++)
				spread += (points[i] - centre).magnitude;
			spread /= points.Count;
		}
	}
}
