/*
 * Stage for the alien level: registers its static entities, links to the alien UI, and runs its
 * script while active. Update keeps one reticle per distinct target of Terran bots and soldiers,
 * while SetTargetEntity and SetTargetPosition give a new Target to each TerranUnit of the selected
 * type. It also answers queries for alien entities (nearest enemy) and for scripts (counts and
 * indexed lookups). Target is the shared value naming either an entity or a navmesh point.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;

public class AlienStage : Stage, IValueContainer
{
	public StageEntity[] StaticEntities;

	public TerranTower TowerPrefab;

	public ParticleSystem ExplosionParticles;

	[NonSerialized]
	public UIGAlien AlienUI;

	public AReticle ReticlePrefab;

	public int SelectedUnitType;

	[NonSerialized]
	public List<AReticle> Reticles = new List<AReticle>();

	public ScriptData Scripts;

	public void Start()
	{
		base.Start();

		Initialise();
	}

	public override void Initialise()
	{
		// AlienUI is set last, so once initialisation has finished, repeated calls stop here.
		if (AlienUI != null)
			return;

		base.Initialise();

		for (int i = 0; i < StaticEntities.Length; i++)
		{
			AddItem(StaticEntities[i]);
		}

		AlienUI = Game.Instance.GameUI.AlienUI;
	}

	public void NotifyActive(bool active)
	{
		if (active)
		{
			Game.Instance.Stats.AlienStats.VisitCount++;
			// Starts the active script only if it is not already running; deactivating ends it
			// through the stored handle.
			if (Scripts.EXE_Active == null)
			{
				Scripts.EXE_Active = Coordinator.Instance.BeginExecution(Scripts.Script_Active, null);
			}
		}
		else if (Scripts.EXE_Active != null)
		{
			Coordinator.Instance.EndExecution(ref Scripts.EXE_Active);
		}
	}

	public T GetNearestEnemy<T>(AlienEntity source, float maxDist2 = float.MaxValue) where T : AlienEntity
	{
		T nearest = null;
		// maxDist2 is a squared distance (AlienTendril passes 4 for a range of 2); because of the
		// > test, an equal distance replaces the current pick, so later entities win ties.
		float nearestDist2 = maxDist2;
		for (int i = 0; i < Entities.Count; i++)
		{
			T candidate = Entities[i] as T;
			IAlienDamageable alienDamageable = candidate as IAlienDamageable;
			if (alienDamageable == null)
			{
				continue;
			}
			if (alienDamageable.IsDead)
			{
				continue;
			}
			// Negative teams are neutral and never count as enemies.
			if ((alienDamageable.Team < 0) || (alienDamageable.Team == source.Team))
			{
				continue;
			}
			if (source is IAlienTargeter && !((IAlienTargeter)source).CanTarget(candidate))
			{
				continue;
			}
			float dist2 = (candidate.transform.position - source.transform.position).sqrMagnitude;
			if (dist2 > nearestDist2)
			{
				continue;
			}
			nearest = candidate;
			nearestDist2 = dist2;
		}
		return nearest;
	}

	public static Vector3 GetNearestPoint(Vector3 pos)
	{
		// in the future this sample should be world position based instead of object position based but all the dual half line seems to match up so whatever

		NavMeshHit info;
		// Searches up to 5 units away across all areas (mask -1); when nothing is hit, the input
		// is returned unchanged.
		if (NavMesh.SamplePosition(pos, out info, 5f, -1))
		{
			return info.position;
		}
		return pos;
	}

	public new void Update()
	{
		base.Update();

		if (ReticlePrefab != null)
		{
			// Target is a struct, so Contains compares all of its fields, BeginTime included;
			// retargeting the same entity yields a new value and therefore a new reticle.
			List<Target> targets = new List<Target>();
			for (int i = 0; i < Entities.Count; i++)
			{
				StageEntity e = Entities[i];
				TerranBot bot = e as TerranBot;
				if ((bot != null) && (!targets.Contains(bot.Target)))
					targets.Add(bot.Target);
				TerranSoldier soldier = e as TerranSoldier;
				if ((soldier != null) && (!targets.Contains(soldier.Target)))
					targets.Add(soldier.Target);
			}
			for (int i = 0; i < Reticles.Count; i++)
			{
				AReticle reticle = Reticles[i];
				// Each live reticle claims its target from the list, so the targets that remain
				// afterwards have no reticle yet.
				int found = targets.IndexOf(reticle.Target);
				if (found >= 0)
				{
					// don't need a new reticle
					targets.RemoveAt(found);
				}
				else
				{
					// reticle is no longer needed
					reticle.End();
					// Decrementing i re-checks the slot that the next reticle slides into after
					// the removal.
					Reticles.RemoveAt(i--);
				}
			}
			for (int i = 0; i < targets.Count; i++)
			{
				Target t = targets[i];

				AReticle reticle = UnityExt.Instantiate(ReticlePrefab, transform, true, false);
				reticle.Begin(t);
				Reticles.Add(reticle);
			}
		}
	}

	public void SetTargetEntity(AlienEntity entity)
	{
		SetTarget(new Target(entity));
	}

	public void SetTargetPosition(Vector3 pos)
	{
		// Point targets are snapped onto the navmesh first.
		pos = AlienStage.GetNearestPoint(pos);
		SetTarget(new Target(pos));
	}

	private void SetTarget(Target target)
	{
		for(int i=0;i<Entities.Count;i++)
		{
			TerranUnit unit = Entities[i] as TerranUnit;

			if (unit == null) continue;
			// Only units whose UnitTypeId matches SelectedUnitType receive the order.
			if (unit.UnitTypeId != SelectedUnitType) continue;

			unit.SetTarget(target);
		}
	}

	public TerranBot GetUnemployedBot(Vector3 nearestPos)
	{
		// Nearest bot that is not busy; null when every bot is busy or there are no bots.
		TerranBot bot = null;
		float best = float.MaxValue;
		for (int i = 0; i < Entities.Count; i++)
		{
			TerranBot unemployed = Entities[i] as TerranBot;
			if (unemployed == null) continue;
			if (unemployed.IsBusy) continue;

			float dist2 = (unemployed.transform.position - nearestPos).sqrMagnitude;
			if (dist2 < best)
			{
				best = dist2;
				bot = unemployed;
			}
		}
		return bot;
	}

	public EvalVariable GetValue(ref TextParser text)
	{
		// Script queries; anything unmatched gives EvalVariable.Invalid.
		if (text.Match("Bot.Count")) return Entities.CountWhere<TerranBot>();
		if (text.Match("AlienBuilding.Count")) return Entities.CountWhere<AlienBuilding>();
		if (text.Match("TerranTower.Count")) return Entities.CountWhere<TerranTower>();
		return EvalVariable.Invalid;
	}

	public Component GetItem(ref TextParser text)
	{
		string idents = text.TakeWord();
		int index = 0;
		// An optional [n] suffix picks index n; without it the index is 0.
		if (text.Match('['))
		{
			index = text.TakeInt();
		}

		switch (idents)
		{
			// The script name BotBox maps to TerranSpawner.
			case "BotBox": return Entities.GetWhere<TerranSpawner>(index);
			case "TerranTower": return Entities.GetWhere<TerranTower>(index);
			case "TerranPlatform": return Entities.GetWhere<TerranPlatform>(index);
		}

		return null;
	}

	public struct Target
	{
		public Vector3 Location;
		public AlienEntity Entity;
		public float BeginTime;

		public Target(AlienEntity entity)
		{
			this.Location = Vector3.zero;
			this.Entity = entity;
			this.BeginTime = Time.time;
		}

		public Target(Vector3 pos)
		{
			this.Location = pos;
			this.Entity = null;
			this.BeginTime = Time.time;
		}

		public bool IsValid
		{
			// A target is valid when it has an entity or a non-zero location, so default(Target)
			// means no target, and a point exactly at the origin also reads as invalid.
			get { return (Entity != null || Location != Vector3.zero); }
		}

		public float TimeSinceBegin
		{
			get { return Time.time - BeginTime; }
		}

		public Vector3 GetPosition()
		{
			// Entity targets follow the entity's current position on each call.
			return (Entity != null) ? Entity.transform.position : Location;
		}
	}

	[Serializable]
	public struct ScriptData
	{
		public RoutineReference Script_Active;
		public RoutineExecution EXE_Active;
	}
}
