/*
 * Neutral resource that can be interacted with once its cooldown has run out. A tap restarts a 60
 * s regrowth during which it scales from 0.1 to 0.8, then it jumps to full size.
 */
using UnityEngine;

public class AlienMineral : AlienEntity
{
	public const float CooldownDuration = 60f;

	/// <summary>
	/// Starting at the cooldown makes it usable as soon as the first Update adds any time.
	/// </summary>
	private float timeSinceHarvest = CooldownDuration;

	public override int Team
	{
		get
		{
			return -1;
		}
	}

	public override bool IsDead
	{
		get
		{
			return false;
		}
	}

	public override bool CanBeInteractedWith
	{
		get
		{
			return timeSinceHarvest > CooldownDuration;
		}
	}

	public void Update()
	{
		timeSinceHarvest += Time.deltaTime;
		transform.localScale = Vector3.one * (CanBeInteractedWith ? 1f : Mathf.Lerp(0.1f, 0.8f, Mathf.InverseLerp(0f, CooldownDuration, timeSinceHarvest)));
	}

	public override void NotifyTapped(Ray mray)
	{
		timeSinceHarvest = 0f;

		base.NotifyTapped(mray);
	}
}
