/*
 * Shared base for alien-stage entities: an abstract team and death state, plus helpers that
 * subclasses call from their own Update. The helpers cover the floating HP bar made through the
 * stage's AlienUI, NavMeshAgent steering and facing, timed melee attacks, passive healing from an
 * AlienHPData, animator state checks, a ground shadow and a damage tint. Attack damage and attack
 * animation share one clock: AttackDelay and AttackInterval turn the time since an attack began
 * into a hit count, and that count also sets the animation phase. hpBarInstance is the state that
 * the HP helpers and OnDestroy share.
 */
using UnityEngine;
using UnityEngine.AI;

[SelectionBase]
public abstract class AlienEntity : StageEntity
{
	/// <summary>
	/// The cast throws if the entity is registered with a stage of another type.
	/// </summary>
	public new AlienStage Stage
	{
		get
		{
			return (AlienStage)base.Stage;
		}
	}

	/// <summary>
	/// Hides the bar at once so it does not stay on the UI after the entity is gone, and clears the
	/// field so no later call reuses it.
	/// </summary>
	public new void OnDestroy()
	{
		if (hpBarInstance != null)
		{
			hpBarInstance.BeginHide(0f);
			hpBarInstance = null;
		}

		base.OnDestroy();
	}

	public SpriteRenderer Shadow;

	public Collider Bounds;

	private Transform shadowParent;

	private Vector3 shadowOffset;

	private Quaternion shadowRot;

	protected UIHPBar hpBarInstance;

	/// <summary>
	/// Seconds between successive hits in ProcessAttackTarget.
	/// </summary>
	public const float AttackInterval = 1f;

	/// <summary>
	/// Offset of the first hit after an attack begins; GetAttackAnimationTiming adds it back, so
	/// each hit falls 0.2 s into the attack clip cycle.
	/// </summary>
	public const float AttackDelay = 0.2f;

	public abstract int Team { get; }

	public abstract bool IsDead { get; }

	protected void UpdateHP(AlienHPData health, bool hideBar = false)
	{
		// A dead damageable with no bar never gets one, while one that already has a bar keeps
		// updating so it can show the dead colour and then hide.
		if ((hpBarInstance == null) && (this is IAlienDamageable) && ((IAlienDamageable)this).IsDead)
			return;

		if (Stage == null)
			return;
		UIGAlien alienUI = Stage.AlienUI;
		if (alienUI == null)
			return;
		UIHPBar uiPrefab = alienUI != null ? alienUI.HPBarPrefab : null;
		// At full HP, or when the caller asks to hide it, the bar is removed only once 2 s have
		// passed since the last heal, so a bar that has just healed to full stays visible briefly.
		if (health.IsFullHP || hideBar)
		{
			if ((health.TimeSinceHeal > 2f) && (hpBarInstance != null))
			{
				hpBarInstance.BeginHide(0f);
				hpBarInstance = null;
			}
		}
		else if ((hpBarInstance == null) && (uiPrefab != null))
		{
			hpBarInstance = alienUI.CreateHPBar();
			hpBarInstance.ChargeBar.color = Color.green;
		}
		if (hpBarInstance != null)
		{
			hpBarInstance.SetCharge(health.HP, health.MaxHP);

			if (alienUI != null)
			{
				Camera uiCamera = Game.Instance.CameraManager.UICamera;
				Camera mainCamera = Game.Instance.CameraManager.MainCamera;

				float alienUnitHeadHeight = 0.3f;
				if (this is AlienBuilding)
				{
					// pulling this number out of a hat because the real position is just where the side of the building is?
					// right at the max bounds of the building seems slightly off so...
					alienUnitHeadHeight = 0.5f;
				}
				// Puts a point 0.3 units above the entity (0.5 for buildings) into screen space
				// with the main camera, then hands the UI camera's ray through that pixel to
				// ProjectTo with the AlienUI's forward and position, so the bar sits over the
				// entity in the UI layer.
				Vector3 screenPos = mainCamera.WorldToScreenPoint(transform.position + new Vector3(0f, alienUnitHeadHeight, 0f));
				Vector3 hpBarWorldPos = uiCamera.ScreenPointToRay(screenPos).ProjectTo(alienUI.transform.forward, alienUI.transform.position);
				this.hpBarInstance.transform.position = hpBarWorldPos;
			}
		}
	}

	protected void CrossfadeHPColor(float duration = 0.2f)
	{
		if (hpBarInstance != null)
		{
			bool dead = (this is IAlienDamageable) ? ((IAlienDamageable)this).IsDead : false;

			hpBarInstance.ChargeBar.CrossFadeColor(dead ? Color.red : Color.green, duration, true, true);
		}
	}

	protected void UpdateAgentWithTarget(AlienStage.Target target, NavMeshAgent agent, bool stop = false)
	{
		if (target.IsValid && !stop)
		{
			Vector3 destination = target.GetPosition();
			if (target.Entity != null)
			{
				// if we're showing a reticle, we don't want them hovering over the center of the platform since it looks like a precise and obviousl mechanic
				destination = Vector3.MoveTowards(destination, transform.position, 0.05f);
			}
			// Re-paths only when the wanted point has moved more than 0.25 units (0.0625 is 0.25
			// squared), so small target jitter does not cause a SetDestination call every frame.
			if ((agent.destination - (destination)).sqrMagnitude > 0.0625f)
			{
				// Entity targets stop 0.2 short and point targets 0.15 short.
				agent.stoppingDistance = (target.Entity != null) ? 0.2f : 0.15f;
				agent.SetDestination(destination);
			}
			agent.isStopped = false;
		}
		else
		{
			agent.isStopped = true;
		}
	}

	protected void ProcessAttackTarget(AlienStage.Target target, bool inRange, ref float attackBeginTime, Animator animator = null)
	{
		if (!inRange)
		{
			// -1 is the not-attacking marker; leaving range resets it, so the next in-range frame
			// starts a fresh attack clock.
			attackBeginTime = -1f;
			return;
		}

		if (target.Entity is IAlienDamageable)
		{
			IAlienDamageable damageable = (IAlienDamageable)target.Entity;
			if (attackBeginTime == -1f)
			{
				attackBeginTime = (Time.time);
			}
			if (attackBeginTime != -1f)
			{
				// Damage equals the number of hit boundaries between last frame's attack time and
				// this frame's. With AttackDelay 0.2 and AttackInterval 1, going from 0.19 s to
				// 0.21 s changes the id from 0 to 1 and deals 1 damage; the next hit is at 1.2 s,
				// and a long frame that spans two boundaries deals 2.
				float atime1 = Time.time - attackBeginTime;
				float atime0 = atime1 - Time.deltaTime;
				int a0 = GetAttackId(atime0);
				int a1 = GetAttackId(atime1);

				if (animator != null)
				{
					float animtiming = GetAttackAnimationTiming(atime1, a1);
					RequireAnimationTiming(animator, "Attack", animtiming, 0f);
				}
				if (a0 != a1)
				{
					damageable.TakeDamage(a1 - a0);
				}
			}
		}
	}

	protected bool UpdateHealTime(ref AlienHPData health, float healInterval = 15f, float firstInterval = -1f)
	{
		// -1 means the first wait after a hit is healInterval as well.
		if (firstInterval == -1f)
			firstInterval = healInterval;

		// While the last hit is more recent than the last heal, the expression is TimeSinceHit -
		// firstInterval + healInterval, so one point becomes due exactly when TimeSinceHit reaches
		// firstInterval; otherwise one point is due per whole healInterval since the last heal.
		// Gate example: with healInterval 1 and firstInterval 3, a hit 3.5 s ago with no later
		// heal gives floor(1.5) = 1 point.
		float sinceAcceptableHeal = (health.TimeSinceHit < health.TimeSinceHeal) ? ((health.TimeSinceHit - firstInterval) + healInterval) : health.TimeSinceHeal;
		int healAmount = Mathf.FloorToInt(sinceAcceptableHeal / healInterval);
		if (healAmount > 0)
		{
			health.Heal(healAmount);
			// Returns true when this call healed and HP is now full; a call with nothing due
			// returns false even at full HP.
			if (health.IsFullHP)
			{
				return true;
			}
		}
		return false;
	}

	protected void UpdateHPBar(UIHPBar hpBarInstance, AlienHPData health, bool isDead)
	{
		if (hpBarInstance != null)
		{
			Color barColour = isDead ? Color.red : Color.green;

			if (isDead)
			{
				// Dead bars pulse with each second of TimeSinceHeal: each cycle starts halfway
				// between white and red and reaches full red 0.3 s in.
				barColour = Color.Lerp(Color.white, barColour, 0.5f + (0.5f * Mathf.InverseLerp(0f, 0.3f, Mathf.Repeat(health.TimeSinceHeal, 1f))));
			}
			else
			{
				// Living bars turn white right after a heal, then fade to full green between 0.3 s
				// and 1 s after it.
				barColour = Color.Lerp(Color.white, barColour, Mathf.InverseLerp(0.3f, 1f, health.TimeSinceHeal));
			}

			hpBarInstance.ChargeBar.color = barColour;
		}
	}

	protected bool GetIsWalking(NavMeshAgent agent)
	{
		if (agent.pathPending)
			return true;

		// A pending path counts as walking; otherwise the agent must be running and more than 0.1
		// beyond its stopping distance.
		return !agent.isStopped && (agent.remainingDistance > (agent.stoppingDistance + 0.1f));
	}

	protected bool GetIsNearTarget(AlienStage.Target target, NavMeshAgent agent, float rangeModifier = 1f, float range = 0f)
	{
		Vector3 targetPos = target.GetPosition();

		// The caller's range grows by 0.4 × rangeModifier. With range 0 and modifier 1, the test
		// is distance < 0.4 to the collider surface, or < 0.5 to the position when the target has
		// no Bounds.
		range += 0.4f * rangeModifier; // not too close

		if (target.Entity != null)
		{
			// we need this hack until we have a proper bump system since xz boundsclosest point was not reachable by nav mesh
			if (target.Entity.Bounds != null)
			{
				Collider c = target.Entity.Bounds;

				// Measures to the nearest point on the target's collider, not to its pivot, so a
				// large target counts as reached at its edge.
				targetPos = c.ClosestPoint(agent.transform.position);
			}
			else
			{
				range += 0.1f * rangeModifier; // don't worry so much about too close
			}
		}

		float dist = (targetPos - agent.transform.position).sqrMagnitude;

		// Comparing squared values on both sides avoids a square root.
		return (dist < (range * range));
	}

	protected bool GetIsAnimation(Animator animator, string state)
	{
		// During a transition the next state decides; a fullPathHash of 0 means there is no
		// transition, so the current state is used.
		AnimatorStateInfo ai = animator.GetNextAnimatorStateInfo(0);
		if (ai.fullPathHash == 0)
		{
			ai = animator.GetCurrentAnimatorStateInfo(0);
		}

		return ai.IsName(state);
	}

	/// <summary>
	/// Returns true only when it had to start a crossfade; it does nothing if the animator is
	/// already in or heading to the state.
	/// </summary>
	protected bool RequireCrossfade(Animator animator, string state, float duration = 0.05f)
	{
		if (GetIsAnimation(animator, state))
		{
			return false;
		}

		animator.CrossFade(state, duration);
		return true;
	}

	protected void RepairAgentFacing(NavMeshAgent agent, AlienStage.Target target)
	{
		if ((agent != null) && GetIsWalking(agent))
		{
			if (!agent.updateRotation)
			{
				// If we're hurdling along at 2 units per second, orient towards the destination instead of the movdir
				// * because we have a damped rig, this ends up looking super bad then we get projected side to side...

				// These numbers aren't actuall related ANYMORE but eh
				Vector3 movdir = agent.velocity;
				float movdir2 = (movdir).sqrMagnitude;
				float maxdir2 = agent.speed * agent.speed;
				// When the agent is slower than agent.speed, the direction toward nextPosition is
				// added, weighted by the missing squared speed, so a slow or starting agent still
				// faces along its path.
				if (movdir2 < maxdir2) movdir += (maxdir2 - movdir2) * (agent.nextPosition - agent.transform.position).normalized;

				if ((movdir).sqrMagnitude > 0.01f)
				{
					// The turn rate is angularSpeed scaled by the squared speed before that boost,
					// capped at 1, so below 1 unit per second the entity turns more slowly.
					RotateToward(Quaternion.LookRotation(movdir), agent.angularSpeed * Mathf.Clamp01(movdir2));
				}
			}
		}
		else if (target.IsValid)
		{
			// Multiplying by 0.00001 raised to deltaTime damps velocity the same way at any frame
			// rate: after one second it is 1e-5 of its starting value.
			if (agent != null) agent.velocity *= Mathf.Pow(.00001f, Time.deltaTime);
			Vector3 wantdir = (target.GetPosition() - transform.position);
			if ((wantdir).sqrMagnitude > 0.01f)
			{
				// Without an agent, as in AlienTendril's call, the turn rate is 720 degrees per
				// second.
				RotateToward(Quaternion.LookRotation(wantdir), (agent != null) ? agent.angularSpeed : 360f * 2);
			}
		}
	}

	private void RotateToward(Quaternion desiredRotation, float rate)
	{
		// rate is in degrees per second.
		transform.rotation = Quaternion.RotateTowards(transform.rotation, desiredRotation, Time.deltaTime * rate);
	}

	protected int GetAttackId(float time)
	{
		time = Mathf.Max(time - AttackDelay);
		// Matches GetAttackTime: ids 1, 2 and 3 begin just after 0.2, 1.2 and 2.2 s.
		return Mathf.CeilToInt(time / AttackInterval);
	}

	protected float GetAttackTime(int id)
	{
		return ((id - 1) * AttackInterval) + AttackDelay;
	}

	protected float GetAttackAnimationTiming(float atime1, int a1)
	{
		const float cycle = 1f;
		// Time since the current hit boundary plus AttackDelay, wrapped to a 1 s cycle; for
		// example, at 1.5 s the id is 2 and its time is 1.2, giving 0.3 + 0.2 = 0.5.
		return Mathf.Repeat(atime1 - GetAttackTime(a1) + AttackDelay, cycle);
	}

	protected void RequireAnimationTiming(Animator animator, string state, float datime, float crossfade = 0f)
	{
		AnimatorStateInfo ai = new AnimatorStateInfo();
		if (crossfade > 0f)
		{
			ai = animator.GetNextAnimatorStateInfo(0);
		}
		// A default AnimatorStateInfo has length 0, so with no crossfade, or with no next state,
		// the current state is read.
		if (ai.length == 0f)
		{
			ai = animator.GetCurrentAnimatorStateInfo(0);
		}
		// Elapsed seconds in the state; when the animator is in another state, AttackDelay is used
		// as the elapsed time.
		float datime1 = ai.IsName(state) ? (ai.normalizedTime * ai.length) : (AttackDelay);
		// The state is re-entered only when the wanted time is behind the animator's, that is,
		// when the wanted phase has wrapped into a new cycle, or when coming from another state
		// with a wanted time under AttackDelay.
		if (datime < datime1)
		{
			if (crossfade == 0f)
			{
				animator.Play(state);
			}
			else
			{
				animator.CrossFade(state, crossfade);
			}
		}
	}

	protected void UpdateShadow()
	{
		if (Shadow != null)
		{
			// The first call caches the shadow's parent, local offset and local rotation, because
			// the world-space writes below overwrite the shadow's own local values.
			if (shadowParent == null)
			{
				shadowParent = Shadow.transform.parent;
				shadowOffset = Shadow.transform.localPosition;
				shadowRot = Shadow.transform.localRotation;
			}

			Shadow.transform.position = shadowParent.TransformPoint(shadowOffset).XZ().Y(0f);
			// we don't want to propogate the rotation of the original object, only the right axis

			Quaternion rot = shadowParent.rotation * shadowRot;
			// The forward axis points straight down, and the parent's up axis (after the cached
			// local rotation) sets which way the sprite turns, so only the heading carries over.
			rot = Quaternion.LookRotation(Vector3.down, rot * Vector3.up);

			Shadow.transform.rotation = rot;
		}
	}

	protected void UpdateDamageFlash(ref MaterialFlash damageFlash, AlienHPData health)
	{
		// A heal tint takes priority over a hit tint. Within 0.5 s of a heal, pale green at 0.6
		// strength fades to nothing; otherwise, within 0.5 s of a hit, white does the same. Alpha
		// is 0 in both cases.
		damageFlash.UpdateState(gameObject, (health.TimeSinceHeal < 0.5f) ? (new Color(0.5f, 1f, 0.6f, 0f) * 0.6f * Mathf.InverseLerp(0.5f, 0f, health.TimeSinceHeal)) :
			(health.TimeSinceHit < 0.5f ? (new Color(1f, 1f, 1f, 0f) * 0.6f * Mathf.InverseLerp(0.5f, 0f, health.TimeSinceHit)) : Color.clear));
	}

	public float GetDistance2To(AlienEntity other)
	{
		// The result is squared, to be compared with squared ranges.
		return (transform.position - other.transform.position).sqrMagnitude;
	}
}
