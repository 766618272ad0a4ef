using UnityEngine;
using UnityEngine.AI;
using UnityEngine.EventSystems;
using System;

/// <summary>
/// Unit that automatically tracks a target.
/// </summary>
public abstract class TerranUnit : AlienEntity, IAlienDamageable {
	/// <summary>
	/// Movement.
	/// </summary>
	public UnityEngine.AI.NavMeshAgent Agent;

	/// <summary>
	/// Unit animations.
	/// </summary>
	public Animator Animator;

	/// <summary>
	/// The distance at which this unit should stop before attacking.
	/// </summary>
	public float AttackRange;

	/// <summary>
	/// Current target.
	/// </summary>
	public AlienStage.Target Target;

	/// <summary>
	/// Gets the current unit state.
	/// </summary>
	public States State;

	/// <summary>
	/// The time at which we last set state.
	/// </summary>
	protected float stateTime;

	/// <summary>
	/// Where are we going if we're jumping?
	/// </summary>
	private Vector3 jumpTarget;

	/// <summary>
	/// Unit type.
	/// </summary>
	public abstract int UnitTypeId { get; }

	/// <summary>
	/// The time at which we recently started attacking.
	/// </summary>
	protected float attackBeginTime;

	/// <summary>
	/// Unit HP values.
	/// </summary>
	public AlienHPData Health = new AlienHPData(1);

	/// <summary>
	/// The material flash instance.
	/// </summary>
	public MaterialFlash DamageFlash;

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
	public override bool IsDead { get { return Health.IsDead; } }

	/// <summary>
	/// Gets a value indicating whether this instance is busy and cannot
	/// be assigned a command, target, or state.
	/// </summary>
	public virtual bool IsBusy { get { return false; } }

	/// <summary>
	/// Gets the time since we last set state.
	/// </summary>
	public float TimeSinceState { get { return Time.time - stateTime; } }

	/// <summary>
	/// Called when the object is initialised.
	/// </summary>
	public void Awake() {
		if(Agent != null) {
			// We'll be implementing our own rotation code.
			Agent.updateRotation = false;
		}
	}

	public virtual void SetTarget(AlienStage.Target target) {
		Target = target;

		// Any new target restarts the attack, since -1 means not attacking.
		attackBeginTime = -1;
	}

	/// <summary>
	/// Called when state changes.
	/// </summary>
	public virtual void SetState(States state) {
		Debug.Log("Setting " + this + " to state " + state);
		State = state;
		// TimeSinceState times the jump when no Jump animation is playing. The agent is enabled
		// only while Pathing, so jumps move the transform directly.
		stateTime = Time.time;

		// Toggle movement.
		Agent.enabled = State == States.Pathing;

		// Switch animations
		switch(State) {
			case States.Holding:
				if(Animator != null) {
					Animator.Play("Idle");
				}
				break;

			case States.Jumping:
				if(Animator != null) {
					Animator.Play("Jump");
				}
				break;
		}
	}

	public void BeginHold() {
		SetState(States.Holding);
	}

	public void BeginJump(Vector3 target) {
		jumpTarget = target;
		SetState(States.Jumping);
	}

	public void BeginJumpAroundPoint(Vector3 pos, float minRange = 1.2f, float maxRange = 1.2f) {
		// Normalizing gives a unit-length direction, so the distance is exactly the random range.
		// The point is then snapped with GetNearestPoint.
		pos += UnityEngine.Random.insideUnitCircle.normalized.Y(0) * UnityEngine.Random.Range(minRange, maxRange);
		pos = AlienStage.GetNearestPoint(pos);

		BeginJump(pos);
	}

	public void Update() {
		// Reset target if it's dead.
		if(Target.Entity != null && Target.Entity.IsDead) {
			// A default target clears both the entity and the attack timer.
			SetTarget(default(AlienStage.Target));
		}

		// Update states.
		if(State == States.Jumping) {
			float time = TimeSinceState;
			// The 0.9 s fallback applies when there is no Animator or Jump is not the current
			// state. Otherwise timing follows the clip.
			float duration = 0.9f;

			if(Animator != null) {
				var info = Animator.GetCurrentAnimatorStateInfo(0);
				
				if(info.IsName("Jump")) {
					// normalizedTime * length is the number of seconds into the clip.
					time = info.normalizedTime * info.length;
					duration = info.length;
				}
			}

			var pos = transform.position;
			
			// Motion is incremental: last frame's offset is removed, the position is moved toward
			// jumpTarget by a fraction built from the previous and current interpolation, and the
			// new offset is added.
			var oldParam = GetJumpAt(time - Time.deltaTime, duration); // prev
			var newParam = GetJumpAt(time, duration); // cur
			
			pos -= oldParam.Offset;
			pos = Vector3.Lerp(pos, jumpTarget, Easing.MakeStateful(oldParam.Interpolation, newParam.Interpolation));
			pos += newParam.Offset;
			
			transform.position = pos;

			// Transit to walking state if done.
			if(time >= duration) {
				// Reaching the duration hands control to Pathing.
				NotifyJumpEnd();
			}
		}

		if(State == States.Pathing) {
			// Reset target if we're there.
			if(Target.Entity == null && GetIsNearTarget(Target, Agent, 1, 0)) {
				// A point target with no entity is dropped once reached.
				SetTarget(default(AlienStage.Target));
			}

			var target = AugmentTarget(Target);
			bool pathHere = false;

			// Attack target if alien:
			if(target.Entity is IAlienDamageable && target.Entity.Team != Team) {
				// This sets a separate path following range while attacking,
				// so that when the unit stops in a 'stopping distance', it can't begin attacking again.
				bool attackRange = GetIsNearTarget(target, Agent, attackBeginTime != -1 ? 2 : 1, AttackRange);
				// attackBeginTime is updated by reference.
				ProcessAttackTarget(target, attackRange, ref attackBeginTime, Animator);

				// Clear target if dead.
				if(target.Entity != null && target.Entity.IsDead) {
					// Cleared in the same frame as the kill, so the unit stops attacking a dead
					// target.
					SetTarget(default(AlienStage.Target));
				}

				if(attackRange) {
					// The in-range result is passed on to UpdateAgentWithTarget.
					pathHere = true;
				}
			}

			// Keep moving towards target.
			UpdateAgentWithTarget(target, Agent, pathHere);

			// Ensure that we're always facing the right way
			RepairAgentFacing(Agent, target);

			if(Animator != null) {
				// Play walk/idle animations.
				bool isWalk = GetIsWalking(Agent);

				// Crossfades only when the walk state changes, so the clip is not restarted every
				// frame.
				if(GetIsAnimation(Animator, "Walk") != isWalk) {
					RequireCrossfade(Animator, isWalk ? "Walk" : "Idle", 0.05f);
				}
			}
		}

		// Update visuals.
		UpdateDamageFlash(ref DamageFlash, Health);
	}

	protected virtual AlienStage.Target AugmentTarget(AlienStage.Target target) {
		return target;
	}

	public void LateUpdate() {
		UpdateHP(Health, false);
		UpdateShadow();
	}

	/// <summary>
	/// Override this to create a different jumping occilation.
	/// </summary>
	protected virtual JumpParameters GetJumpAt(float time, float duration) {
		// The unit rises during 30% to 80% of the jump, peaking at 3 units at 55%. For example,
		// timeS 0.55 gives interpS 0.5 and a height of 3. Horizontal progress uses the same
		// window.
		float timeS = time / duration;
		float interpS = Mathf.InverseLerp(0.3f, 0.8f, timeS);

		return new JumpParameters() {
			Offset = new Vector3(0, Mathf.Lerp(0, 3, Mathf.Sin(interpS * Mathf.PI)), 0),
			Interpolation = interpS
		};
	}

	/// <summary>
	/// Called when a jump ends.
	/// </summary>
	protected virtual void NotifyJumpEnd() {
		SetState(States.Pathing);
	}

	/// <summary>
	/// Applies damage.
	/// </summary>
	/// <param name="amount">Amount.</param>
	public void TakeDamage(float amount) {
		Health.TakeDamage(amount);
		
		if(Health.IsDead) {
			// Destroy is deferred to the end of the frame, so the transform can still be read
			// below.
			Destroy(gameObject);
			Stage.ExplosionParticles.transform.position = transform.position;
			Stage.ExplosionParticles.Play();
		}
	}

	/// <summary>
	/// Offset is added on top of the interpolated position. Interpolation is horizontal progress
	/// from 0 to 1.
	/// </summary>
	public struct JumpParameters {
		public Vector3 Offset;
		public float Interpolation;
	}

	public enum States {
		// Sitting around and waiting to be interacted with.
		Holding,
		// Jumping around.
		Jumping,
		// Running on a path to a target.
		Pathing,
	}
}
