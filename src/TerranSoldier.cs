/*
 * Soldier unit that, when it has no valid target, picks the nearest enemy and times a projectile
 * to each attack; its jumps slide flat.
 */
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Unit that automatically tracks a target.
/// </summary>
public class TerranSoldier : TerranUnit {
	/// <summary>
	/// Reference to projectile that this soldier shoots.
	/// </summary>
	public TEProjectile Shooter;

	public TerranSoldier () {
		// Overrides the base default of 1 health.
		Health = new AlienHPData(2);
	}

	public override int UnitTypeId { get { return 1; } }

	public void Update() {
		base.Update();

		// Handle shooting.
		if(attackBeginTime != -1 && Target.IsValid) {
			float delay = attackBeginTime - AttackDelay;
			int attackId = GetAttackId(Time.time - delay);
			float attackTime = GetAttackTime(attackId);
			float dist = (Target.GetPosition() - transform.position).magnitude;

			// Flight time is the current distance divided by projectile speed, so the shot reaches
			// where the target is now.
			Shooter.DurationOverride = dist / Shooter.Speed;
			Shooter.Trigger(attackTime + delay);
		}
	}

	protected override AlienStage.Target AugmentTarget (AlienStage.Target target)
	{
		// Try to find a new target.
		if(!target.IsValid) {
			// This searches only when the current target is invalid, and a null result leaves the
			// target unchanged.
			AlienEntity newTarget = Stage.GetNearestEnemy<AlienEntity>(this, 1.5f);

			if(newTarget != null) {
				target = new AlienStage.Target(newTarget);
			}
		}

		return base.AugmentTarget (target);
	}

	protected override JumpParameters GetJumpAt(float time, float duration) {
		// A zero offset gives a flat slide with no height arc, eased across the whole duration.
		return new JumpParameters() {
			Offset = Vector3.zero,
			Interpolation = Easing.PowerInOut(0, 1, 1.5f, Mathf.InverseLerp(0, duration, time))
		};
	}
}
