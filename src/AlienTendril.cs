/*
 * Stationary team 1 attacker built with an AlienHPData of 3. Each frame it keeps or picks the
 * nearest enemy within 2 units, turns toward it, and strikes when the attack timing reaches its
 * impact point. Damage taken plays a hit or death animation, and LateUpdate then updates the HP
 * bar, which is hidden when dead.
 */
using System;
using UnityEngine;

public class AlienTendril : AlienEntity, IAlienDamageable
{
	public Animator Animator;

	public AlienStage.Target Target;

	public readonly float Range = 2f;

	public AlienHPData Health = new AlienHPData(3f);

	public MaterialFlash DamageFlash = default(MaterialFlash);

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

	public void OnEnable()
	{
		if (Animator != null)
		{
			// Re-enabling resumes the pose that matches current health.
			Animator.Play(Health.IsDead ? "Dead" : "Idle");
		}
	}

	public void Update()
	{
		if (hpBarInstance != null)
		{
			UpdateHPBar(hpBarInstance, Health, Health.IsDead);
		}

		if (!IsDead)
		{
			const float mattackTime = 1.4f;
			const float attackImpact = 0.7f;

			if (Target.IsValid)
			{
				AlienEntity targetEntity = Target.Entity;
				// can no longer resume attack or self heal, b
				if (targetEntity.GetDistance2To(this) > (Range * Range))
				{
					SetTarget(default(AlienStage.Target));
				}
			}
			if (!Target.IsValid)
			{
				// Range*Range is passed because GetNearestEnemy takes a squared limit.
				AlienEntity targetEntity = this.Stage.GetNearestEnemy<AlienEntity>(this, Range * Range);
				if (targetEntity != null)
				{
					SetTarget(new AlienStage.Target(targetEntity));
				}
			}
			if (Target.IsValid)
			{
				// accumulate attack
				float datime = Target.TimeSinceBegin / mattackTime;
				float datime0 = (Target.TimeSinceBegin - Time.deltaTime) / mattackTime;
				RequireAnimationTiming(Animator, "Attack", datime, 0.1f);
				// No agent is passed, so it only turns in place toward the target, at 720 degrees
				// per second.
				RepairAgentFacing(null, Target);
				// The hit lands on the frame whose time crosses 0.7 of the 1.4 s cycle, which is
				// 0.98 s after the target began.
				if ((datime0 < attackImpact) && (datime >= attackImpact))
				{
					// attempt to impact

					AlienEntity targetEntity = Target.Entity;
					if (targetEntity is IAlienDamageable)
					{
						((IAlienDamageable)targetEntity).TakeDamage(1f);
					}
				}
			}
		}
		else
		{
			SetTarget(default(AlienStage.Target));
		}
		UpdateDamageFlash(ref DamageFlash, Health);
	}

	public void LateUpdate()
	{
		// ie after bots have been killed
		UpdateHP(Health, Health.IsDead);
	}

	private void SetTarget(AlienStage.Target target)
	{
		this.Target = target;
	}

	public void TakeDamage(float amount)
	{
		// Hits on a dead tendril are ignored so that the death animation is not replaced.
		if (Health.IsDead)
		{
			return;
		}
		Health.TakeDamage(amount);
		if (Health.IsDead)
		{
			NotifyDead(true);
		}
		else if (Animator != null)
		{
			Animator.CrossFade("Damage", 0.05f);
		}
	}

	private void NotifyDead(bool dead)
	{
		if (Animator != null)
		{
			Animator.CrossFade(dead ? "Dead" : "Damage", 0.1f);
		}
	}
}
