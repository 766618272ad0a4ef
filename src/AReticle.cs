/*
 * Sprite marker that follows an AlienStage.Target. It pops in over 0.3 s after Begin, then shrinks
 * away over 0.3 s after End before destroying itself. AlienStage.Update creates one per target and
 * calls End when that target disappears.
 */
using UnityEngine;

/// <summary>
/// Displays a reticle around the position
/// no actual functionality, just some bling
/// </summary>
public class AReticle : MonoBehaviour
{
	public AlienStage.Target Target;

	public SpriteRenderer SpriteRenderer;

	private float startTime;

	private Vector2 initialSize;

	/// <summary>
	/// A value of -1 means End has not been called yet; it stays below startTime, so the removal
	/// check in LateUpdate cannot pass.
	/// </summary>
	private float endTime = -1f;

    public void Awake()
	{
		initialSize = SpriteRenderer.size;
	}

	public void Begin(AlienStage.Target target)
	{
		startTime = Time.time;
		Target = target;
	}

	public void End()
	{
		endTime = Time.time;
	}

	public void LateUpdate()
	{
		// Destroy waits 0.3 s after End so that the shrink below can finish first.
		if (endTime >= startTime  &&  Time.time >= endTime + 0.3f)
		{
			Destroy(gameObject);
			return;
		}

		transform.position = Target.GetPosition();
		if (Target.Entity != null)
		{
			transform.rotation = Target.Entity.transform.rotation;
		}

		Vector3 scale = Vector3.one;

		// While endTime is still -1 this difference is at least 1, so the shrink only applies
		// after End.
		if (Time.time - endTime < 0.3f)
		{
			scale *= Easing.PowerIn(1f, 0f, 2f, Mathf.InverseLerp(0f, 0.3f, Time.time - endTime));
		}
		if (Time.time - startTime < 0.3f)
		{
			scale *= Easing.BackEase(0f, 1f, 1f, Mathf.InverseLerp(0f, 0.3f, Time.time - startTime));
		}
		transform.localScale = scale;
	}
}
