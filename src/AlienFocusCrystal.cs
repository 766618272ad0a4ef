/*
 * Neutral, non-interactive object that linked towers aim at by default while the gate is alive.
 * When the tower on every linked platform is targeting it and firing, it drives the laser effect
 * and drains the gate each frame.
 */
using UnityEngine;

public class AlienFocusCrystal : AlienEntity
{
	public TerranPlatform[] LinkedPlatforms;

	public TELaser LaserEffect;

	public AlienGate Gate;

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

	public void Update()
	{
		bool gateAlive = (Gate != null) && !Gate.IsDead;

		int powered = 0, unpowered = 0;
		for (int i = 0; i < LinkedPlatforms.Length; i++)
		{
			TerranPlatform platform = LinkedPlatforms[i];
			TerranTower tower = (platform != null) ? platform.Tower as TerranTower : null;

			// Once the gate is gone, the default target is cleared to an empty Target.
			if (tower != null)
			{
				// towers without tower should target us
				tower.SetDefaultTarget(gateAlive ? new AlienStage.Target(this) : default(AlienStage.Target));
			}

			// A platform with no tower counts as unpowered.
			if ((tower != null) && tower.IsTargeting(this) && tower.IsFiring())
			{
				powered++;
			}
			else
			{
				unpowered++;
			}
		}

		if (unpowered == 0)
		{
			// hack!
			LaserEffect.Trigger(Time.time - 0.1f);
			// The gate loses deltaTime each frame, which is one point per second of full fire.
			Gate.TakeDamage(Time.deltaTime);
		}
	}
}
