using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The frame rate the game asks for. Animations request a quality for some seconds (0 is the full
/// frame rate, 1 the idle one); the lowest quality number among the requests still running wins,
/// and with none left the rate falls back to IdleQuality.
/// </summary>
public class TimeQuality : MonoBehaviour
{
	public int FullFrameRate = 60;
	public int IdleFrameRate = 30;
	public float IdleQuality = 1;

	private struct Request
	{
		public float Quality;
		public float Until;
	}

	private readonly List<Request> requests = new List<Request>();

	public void Require(float quality, float seconds)
	{
		requests.Add(new Request { Quality = quality, Until = Time.realtimeSinceStartup + seconds });
	}

	/// <summary>
	/// Drops lapsed requests and applies the frame rate of the best one left.
	/// </summary>
	public void Update()
	{
		float now = Time.realtimeSinceStartup;
		float quality = IdleQuality;
		for (int i = 0; i < requests.Count; i++)
		{
			if (requests[i].Until <= now)
			{
				requests.RemoveAt(i--);
				continue;
			}
			quality = Mathf.Min(quality, requests[i].Quality);
		}

		Application.targetFrameRate = Mathf.RoundToInt(Mathf.Lerp(FullFrameRate, IdleFrameRate, quality));
	}
}
