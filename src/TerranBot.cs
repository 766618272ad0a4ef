/*
 * Drives a bot unit that walks to a platform, places a tower on it, then hops away. Per-frame
 * checks in Update and landing checks in NotifyJumpEnd both watch the stored construction state.
 * Either can trigger the build, whichever reaches the platform first. Any new target clears that
 * state.
 */
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Random = System.Random;

public class TerranBot : TerranUnit
{
	/// <summary>
	/// Non-null only while a build is in progress; IsBusy reports this.
	/// </summary>
	Construction_Tower? construction;

	public ParticleSystem? GroundParticles;

	public override bool IsBusy => construction != null;
	public override int UnitTypeId => 0;

	public void BeginConstruct(TerranPlatform platform, TerranPlatformItem prefab)
	{
		// SetTarget clears construction, so it must run before construction is assigned below.
		SetTarget(new AlienStage.Target(platform.transform.position));

		construction = new Construction_Tower();
		construction.Initialise(platform, prefab);
	}

	void EndConstruction()
	{
		SetTarget(new AlienStage.Target());
		construction = null;
	}

	public override void SetTarget(AlienStage.Target target)
	{
		base.SetTarget(target);
		construction = null;
	}

	public override void SetState(States state)
	{
		if (GroundParticles != null)
		{
			var emission = GroundParticles.emission;
			// Ground particles stop emitting while the bot is airborne.
			emission.enabled = state != States.Jumping;
		}

		base.SetState(state);
	}

	public new void Update()
	{
		UpdateHealTime(ref Health, 5, 15);
		base.Update();

		if (construction != null)
		{
			if (State == States.Pathing)
			{
				Vector3 targetPos = construction.Platform.transform.position;

				// dist is squared, so the 0.1 threshold is about 0.32 units and the 4 below is 2
				// units.
				float dist = (targetPos - transform.position).XZ().sqrMagnitude;
				if (dist < 0.1f && !construction.Platform.HasTower)
				{
					construction.Platform.EndConstruct(construction.Prefab);
					var tower = construction.Platform.Tower;
					// The new tower starts at zero scale so the growth block below can scale it
					// up.
					if (tower) tower.transform.localScale = Vector3.zero;
				}

				if (construction.Platform.HasTower)
				{
					if (construction.Platform.TimeSinceTowerBuild > 0.5f)
					{
						// Once the tower is over 0.5 s old, the bot hops clear of it.
						BeginJumpAroundPoint(targetPos, 1.2f, 1.2f);
					}
				}
				else if (dist < 4)
				{
					BeginJump(targetPos);
				}
			}

			if (construction.Platform.HasTower)
			{
				var tower = construction.Platform.Tower;
				float age = construction.Platform.TimeSinceTowerBuild;
				// Age at the previous frame, used to apply only this frame's eased change.
				float deltaAge = age - Time.deltaTime;

				const float GrowthDuration = 0.5f;
				const float EaseDuration = 0.3f;

				if (age < GrowthDuration)
				{
					Vector3 pos = transform.position;
					// Removing last frame's eased offset and adding this frame's raises the bot by
					// 0.7 in total over 0.3 s. After that, both values clamp to 1 and cancel.
					pos.y -= Easing.PowerInOut(0f, 0.7f, 2f, Mathf.InverseLerp(0f, EaseDuration, deltaAge));
					pos.y += Easing.PowerInOut(0f, 0.7f, 2f, Mathf.InverseLerp(0f, EaseDuration, age));
					transform.position = pos;

					tower.transform.localScale = Vector3.one * Easing.PowerInOut(0f, 1f, 2f, Mathf.InverseLerp(0f, EaseDuration, age));
				}
				else
				{
					tower.transform.localScale = Vector3.one;
					BeginJumpAroundPoint(construction.Platform.transform.position, 1.2f, 1.2f);
					// Clears the build via SetTarget with an empty target.
					EndConstruction();
				}
			}
		}
	}

	protected override void NotifyJumpEnd()
	{
		if (construction != null)
		{
			float dist = (construction.Platform.transform.position - transform.position).XZ().sqrMagnitude;
			
			// A landing within about 0.45 units builds the tower if there is none, or else hops
			// clear. A farther landing resumes pathing toward the platform.
			if (dist < 0.2f)
			{
				if (!construction.Platform.HasTower)
				{
					construction.Platform.EndConstruct(construction.Prefab);
					SetState(States.Holding);
				}
				else
				{
					BeginJumpAroundPoint(transform.position, 1.2f, 1.2f);
				}
			}
			else
			{
				SetState(States.Pathing);
			}
		}
		else
		{
			base.NotifyJumpEnd();
		}
	}
}
