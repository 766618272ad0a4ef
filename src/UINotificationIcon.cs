/*
 * Animates a notification icon. It bubbles in over 0.8 s after enabling and breathes with a
 * 2-second sine. Each 12-second cycle starts with a fast-decaying wobble in scale, and optionally
 * in rotation.
 */
using UnityEngine;

public class UINotificationIcon : MonoBehaviour
{
	/* ### Animation stuff ### */
	public float TimeSinceActivation { get { return Time.time - activationTime; } }

	private float activationTime;
	public float BreatheIntensity = 0.1f;
	public float BubbleIntensity = 0.5f;
	public float BubbleRotationIntensity = 0f;

	private Quaternion initialRotation;

	public void OnEnable()
	{
		activationTime = Time.time;
		initialRotation = transform.localRotation;
	}

	public void LateUpdate()
	{
		RectTransform trans = (RectTransform)transform;

		// Shifts each instance's cycle by up to 149/16 ≈ 9.3 s based on its ID, so icons don't
		// wobble together. The 0.001^t factor shrinks the wobble to 0.1% after one second.
		float time = (Time.time + Mathf.Abs((GetInstanceID() % 150)) / 16f) % 12f;

		float beatSin = Mathf.Sin(Time.time * Mathf.PI);
		float bubbleSin = Mathf.Sin(time * 6f * 4f) * Mathf.Pow(0.001f, time);
		trans.localScale = Vector3.one * Easing.BubbleEase(0f, 1f, 1f, 3f, Mathf2.Unlerp(0f, 0.8f, TimeSinceActivation)) * (1f + BreatheIntensity * beatSin) * (1f + BubbleIntensity * bubbleSin);

		if (BubbleRotationIntensity > 0f)
		{

			float bubbleRaw = Mathf.Sin(time * 6f * 4f) * Mathf.Pow(0.001f, time);
			trans.localRotation = initialRotation * Quaternion.AngleAxis(BubbleRotationIntensity * bubbleRaw, Vector3.forward);
		}
	}
}
