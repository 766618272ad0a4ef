using UnityEngine;
using UnityEngine.EventSystems;
using System;

/// <summary>
/// A platform item that automatically targets and attacks the nearest alien.
/// </summary>
public class TerranTower : TerranPlatformItem {
	/// <summary>
	/// The system that rotates towards the target.
	/// </summary>
	public Transform Pivot;

	/// <summary>
	/// Animator reference.
	/// </summary>
	public Animator Animator;

	/// <summary>
	/// The shoot distance.
	/// </summary>
	public float Range = 3;

	/// <summary>
	/// Shooting effect.
	/// </summary>
	public TEffect ShootEffect;

	/// <summary>
	/// Default target.
	/// </summary>
	AlienStage.Target defaultTarget;

	/// <summary>
	/// Current target.
	/// </summary>
	AlienStage.Target target;

	/// <summary>
	/// The time at which we set a target, or -1.
	/// </summary>
	float targetTime;

	/// <summary>
	/// Cached rotation.
	/// </summary>
	Quaternion initPivotRot;

	/// <summary>
	/// Returns true if the entity can be interacted with.
	/// </summary>
	public override bool CanBeInteractedWith { get { return false; } }

	/// <summary>
	/// Gets the team ID.
	/// </summary>
	public override int Team { get { return 0; } }

	/// <summary>
	/// Returns true if the entity is not in a functional state.
	/// </summary>
	public override bool IsDead { get { return false; } }

	/// <summary>
	/// Gets the time since we last targeted.
	/// </summary>
	public float TimeSinceTarget { get { return Time.time - targetTime; } }

	/// <summary>
	/// Gets a value indicating whether this instance has a target.
	/// </summary>
	public bool HasTarget { get { return target.Entity is IAlienDamageable; } }

	public void Awake() {
		// The aim rotation is composed with this starting world rotation, so the model's rest
		// orientation is kept.
		initPivotRot = Pivot.rotation;
		// Starting the timer now makes the first 0.1 s count as a fresh target, which triggers an
		// immediate search.
		targetTime = Time.time;
	}

	/// <summary>
	/// Falls back to the default target when there is no current entity.
	/// </summary>
	public bool IsTargeting(AlienEntity entity) {
		if(target.Entity != null) {
			return entity == target.Entity;
		} else {
			return entity == defaultTarget.Entity;
		}
	}

	public bool IsFiring() {
		// Firing counts as started one second after any target change.
		return TimeSinceTarget > 1.0f;
	}

	public void SetDefaultTarget(AlienStage.Target target) {
		defaultTarget = target;
	}

	public void SetTarget(AlienStage.Target target) {
		this.target = target;
		targetTime = Time.time;
	}

	public void Update() {
		// Reset target if it's dead.
		if((target.Entity is IAlienDamageable) && target.Entity == null) {
			// A destroyed Unity object still passes the type test but compares equal to null.
			SetTarget(new AlienStage.Target());
		}

		// Idle: Look for targets.
		if(!(target.Entity is IAlienDamageable) && (TimeSinceTarget < 0.1f || UnityEngine.Random.value < Time.deltaTime * 2)) {
			// The search runs in the first 0.1 s after a target change. After that it runs on
			// average about twice per second, with a chance of deltaTime * 2 each frame.
			var newTarget = Stage.GetNearestEnemy<AlienEntity>(this, Range * Range);

			if(newTarget != null) {
				SetTarget(new AlienStage.Target(newTarget));
				Animator.SetTrigger("Shoot");
			}
		}

		// Track current target/random direction:
		var activeTarget = target;

		// With a point target or none, a valid default target takes priority.
		if(target.Entity == null && defaultTarget.IsValid) {
			activeTarget = defaultTarget;
		}

		float time = TimeSinceTarget;

		if(activeTarget.IsValid) {
			Pivot.rotation = Quaternion.Lerp(Pivot.rotation
				, Quaternion.LookRotation(activeTarget.GetPosition() - Pivot.transform.position + Vector3.down * 0.2f) * initPivotRot
				, Easing.StatefulPowerInOut(time, Time.deltaTime, 0.5f, 2)
			);
		}

		// Damage target, if appropriate.
		if(activeTarget.Entity != null) {
			// Update effect target, if appropriate
			if(time > 0.50f && ShootEffect is ITE_Target) {
				((ITE_Target)ShootEffect).Target = activeTarget.Entity;
			}

			if(activeTarget.Entity is IAlienDamageable) {
				var dmg = activeTarget.Entity as IAlienDamageable;

				// Damage lands once, only on the frame where time crosses 1 s.
				if(time > 1 && time - Time.deltaTime <= 1) {
					dmg.TakeDamage(1);
				}

				if(time > 2) {
					// Dropping the target after 2 s lets the idle search pick one again.
					SetTarget(new AlienStage.Target());
				}

				// The effect is scheduled for 0.8 s after targeting.
				ShootEffect.Trigger(targetTime + 0.8f);
			} else {
				// For non-damageable entities, the effect is scheduled no earlier than 0.1 s ago.
				ShootEffect.Trigger(Mathf.Max(targetTime + 0.8f, Time.time - 0.1f));
			}
		} else {
			// Wander around in a circle.
			if(time > 1.5f && UnityEngine.Random.value < Time.deltaTime) {
				// Random direction
				var rand = UnityEngine.Random.insideUnitCircle.Y(0) * 5;
				
				// Offsets shorter than 1 unit are pushed out to 2, so the turn stays visible.
				if(rand.sqrMagnitude < 1) {
					// Make sure we don't turn towards our origin too much.
					rand = rand.normalized * 2;
				}

				// A position target has no Entity, so the idle search keeps running while
				// wandering.
				SetTarget(new AlienStage.Target(transform.position + rand));
			}
		}
	}

	public void LateUpdate() {
		UpdateShadow();
	}
}
