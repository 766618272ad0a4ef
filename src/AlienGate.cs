/*
 * Team 1 gate built with an AlienHPData of 5 and damaged by outside callers. Each frame it updates
 * its HP bar, heals, and wobbles when hit; after dying it shrinks for 0.3 s and then destroys
 * itself.
 */
using UnityEngine;

public class AlienGate : AlienEntity
{
	public AlienHPData Health = new AlienHPData(5f);

	public override bool CanBeInteractedWith
	{
		get
		{
			return false;
		}
	}

	public override int Team
	{
		get
		{
			return 1;
		}
	}

	public override bool IsDead
	{
		get
		{
			return Health.IsDead;
		}
	}

	public void TakeDamage(float amount)
	{
		if (Health.IsDead)
		{
			return;
		}
		if (Health.TakeDamage(amount))
		{
			NotifyDeath();
		}
	}

	public void Update()
	{
		if (Health.IsDead && (Health.TimeSinceHit > 0.3f))
		{
			Destroy(gameObject);
			return;
		}

		UpdateHP(Health);
		// Heals one point per second, starting 3 s after the last hit.
		UpdateHealTime(ref Health, 1f, 3f);

		if (hpBarInstance != null)
		{
			UpdateHPBar(hpBarInstance, Health, false);
		}

		// The hit wobble lasts 0.1 s and is twice as strong at 0 HP as at full HP; lower HP also
		// scales the gate up toward 1.2.
		float wildStand = Mathf.InverseLerp(0.1f, 0f, Health.TimeSinceHit) * Mathf.Lerp(1f, 0.5f, Health.HPNorm);
		float wild1 = Mathf.Sin(Time.time * 40f) * wildStand;
		float wild2 = Mathf.Sin(Time.time * 20f) * wildStand;
		transform.localScale = (Vector3.one * Mathf.Lerp(1.2f, 1f, Health.HPNorm)) * (1f + 0.05f * wild1);

		if (Health.IsDead)
		{
			// Scale eases down to zero over the 0.3 s before the Destroy at the top of Update.
			transform.localScale *= Easing.BackEase(0f, 1f, 1f, 1f - Mathf.InverseLerp(0f, 0.3f, Health.TimeSinceHit));
		}

		transform.localRotation = Quaternion.AngleAxis(2f * wild2, Vector3.forward);
	}

	private void NotifyDeath()
	{
	}
}
