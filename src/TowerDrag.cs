/*
 * Turns a press, drag and release on the current stage into one of several actions. It picks up a
 * tower and drops it into a slot or onto a same-type tower to merge them, opens tower boxes by tap
 * or by sweeping over them, drags a buff area on a hard press, taps entities, and on alien stages
 * sets a target. BeginInteraction records a DragParameters for what lies under the press.
 * UpdateInteraction picks a mode once the drag distance or pressure threshold is passed, then
 * tracks the pointer ray. Update moves a carried tower toward the pointer each frame,
 * EndInteraction resolves the drop, and CancelInteraction rebinds the tower to its source slot. A
 * successful merge starts a timed chain of automatic merges that Update runs, and each new press
 * cancels it.
 */
using System;
using System.Linq;
using UnityEngine;

public class TowerDrag : MonoBehaviour, IInteractionBegin, IInteractionUpdate, IInteractionEnd, IInteractionCancel
{
	/// <summary>
	/// Total pointer travel, as reported by Performance.TotalDrag, beyond which an undecided press
	/// on a tower becomes a tower or box drag.
	/// </summary>
	public const float RequiredDragForTowerDrag = 16f;
	/// <summary>
	/// On release of a press that never started a drag, a tower shoots or a box opens only if total
	/// travel stayed below this.
	/// </summary>
	public const float RequiredDragForBoxOpen = 64f;

	/// <summary>
	/// State for one press, alive from BeginInteraction until ClearDragging sets the field to null.
	/// </summary>
	public class DragParameters
	{
		public Modes Mode;

		public StageEntity Entity;
		public Stage Stage;

		public TowerSlot Source;
		/// <summary>
		/// Holds a TowerSlot when the stage has slots, otherwise a Tower chosen as merge target.
		/// </summary>
		public MonoBehaviour Destination;

		public Vector3 Velocity;
		public Ray MouseRay; // world-space mouse ray at last frame

		public enum Modes
		{
			None,
			Tower,
			Box,
			Buff,
			Entity,
		}

		public Tower Tower
		{
			get { return Entity as Tower; }
		}

		public float TimeSinceStart
		{
			get
			{
				return Time.time - startTime;
			}
		}
		/// <summary>
		/// Zero means no drag has started yet; Start sets it only once per press.
		/// </summary>
		public float startTime;

		public bool Started
		{
			get { return startTime > 0; }
		}

		public void Start()
		{
			if (startTime == 0)
				startTime = Time.time;
		}

		/// <summary>
		/// Keeps exactly the current destination slot locked: the old slot is unlocked before the
		/// new one is locked, and passing the same object changes nothing.
		/// </summary>
		public void SetDestination(MonoBehaviour destination)
		{
			if (Destination != destination)
			{
				if (Destination is TowerSlot)
					(Destination as TowerSlot).Unlock();
				Destination = destination;
				if (Destination is TowerSlot)
					(Destination as TowerSlot).Lock();
			}
		}
	}

	public Game Game
	{
		get { return Scene.Instance.Game; }
	}

	public DragParameters Dragging;

	private TowerDragVisuals TowerDragVisuals;

	public AudioSourceRandomizer Sound_PickUp;
	public AudioSourceRandomizer Sound_Drop;

	public void BeginInteraction(Performance performance)
	{
		var mcam = UnityEngine.Camera.main;
		if (mcam == null)
		{
			// With no main camera the press is deferred and no drag state is created.
			performance.Defer(true);
			return;
		}

		var mray = mcam.ScreenPointToRay(performance.ClickPosition);

		var stage = Game.Stage;

		// Entities implementing INotifyRayPreview see the press ray before anything is picked.
		SendRayPreview(mray);

		var entity = GetEntityUnderRay<StageEntity>(mray);
		// With force touch enabled, a press on empty space is kept so that a hard press can start
		// a buff drag. On an alien stage it is kept too: a tap there sets the units' target.
		if (entity == null && !Game.EnableForceTouch && !(stage is AlienStage))
		{
			performance.Defer(true);
			return;
		}

		// The IsSlot selector finds the slot currently holding the pressed tower; it becomes the
		// home the tower returns to if the drop fails.
		TowerSlot source = null;
		if (entity is Tower)
			source = stage.GetWhere<TowerSlot, IsSlot>(new IsSlot { Tower = (Tower)entity });

		// cancel auto merge in progress
		CancelAutoMerge();

		// Drag state is created even with no entity (force touch or alien stage); the stage then
		// falls back to Game.Stage, and the mode stays None until a drag starts.
		Dragging = new DragParameters
		{
			Entity = entity,
			Stage = entity != null ? entity.Stage : Game.Stage,
			Source = source,
			Destination = null,
			Velocity = Vector3.zero,
		};
		Dragging.MouseRay = mray;
	}

	void SendRayPreview(Ray mray)
	{
		var stage = Game.Stage;
		for (int i = 0; i < stage.Entities.Count; i++)
		{
			var entity = stage.Entities[i] as INotifyRayPreview;
			if (entity == null)
				continue;

			entity.NotifyRayPreview(mray);
		}
	}

	/// <summary>
	/// Returns the entity of type T whose squared distance to the ray is smallest and below
	/// maxDist2 (default 2.25, so within 1.5 units). Passing merge keeps only other towers of that
	/// tower's type; interactableOnly false also admits entities that cannot be interacted with.
	/// </summary>
	T GetEntityUnderRay<T>(Ray mray, Tower merge = null, float maxDist2 = 2.25f, bool interactableOnly = true) where T : StageEntity
	{
		var stage = Game.Stage;

		T found = null;
		for (int i = 0; i < stage.Entities.Count; i++)
		{
			var entity = stage.Entities[i] as T;
			if (entity == null)
				continue;
			if (interactableOnly && !entity.CanBeInteractedWith)
				continue;
			if (merge != null)
			{
				var tower = entity as Tower;
				if (tower == null)
					continue;
				if (tower == merge)
					continue;
				if (tower.Type != merge.Type)
					continue;
			}
			var mdist = entity.GetDistance2ToRay(mray);
			if (mdist < maxDist2)
			{
				found = entity;
				// Shrinking the limit to each hit makes the closest one win: hits at 1.0 then 0.5
				// keep the second, and a later one at 0.8 is rejected.
				maxDist2 = mdist;
			}
		}
		return found;
	}

	/// <summary>
	/// Only the first call per press has any effect, because Started is checked first.
	/// </summary>
	void StartDragging(DragParameters.Modes mode)
	{
		if (Dragging.Started)
			return;

		Dragging.Mode = mode;

		if (mode == DragParameters.Modes.Tower)
		{
			var tower = Dragging.Tower;
			// A box in Tower mode returns before Dragging.Start, so the press stays unstarted and
			// plays no sound.
			if (tower is TowerBox)
				return;
			tower.NotifyDragging(true, Vector3.zero);
			var source = Dragging.Source;
			// The tower leaves its slot, but the slot stays locked while the tower is carried;
			// EndInteraction or CancelInteraction unlocks it.
			if (source != null)
				source.Unbind(tower);
			if (source != null)
				source.Lock();

			var stage = Dragging.Stage;
			// Any leftover visuals are destroyed before a fresh copy is parented to the carried
			// tower.
			if (TowerDragVisuals != null)
			{
				UnityEngine.Object.Destroy(TowerDragVisuals.gameObject);
				TowerDragVisuals = null;
			}
			if (stage.TowerDragVisuals != null)
			{
				TowerDragVisuals = UnityExt.Instantiate(stage.TowerDragVisuals, tower.transform, true, false);
				TowerDragVisuals.transform.localPosition = Vector3.zero;
			}
		}
		Dragging.Start();

		if (Sound_PickUp != null)
			Sound_PickUp.Play();
	}

	public void UpdateInteraction(Performance performance)
	{
		// A second touch hands the interaction off.
		if (performance.TouchCount > 1)
		{
			performance.Defer(true);
			return;
		}

		var mcam = UnityEngine.Camera.main;
		if (mcam == null)
			return;

		if (Dragging == null)
			return;

		// should we start dragging?
		if (!Dragging.Started)
		{
			// Without force touch, pressure stays 0 against a threshold of (1+2)/2 = 1.5, so a
			// buff drag can never start. With an offset of 0.5 from GetPressure, the threshold
			// becomes 0.75.
			float pressure = 0f;
			float pressureOffset = 2f;
			if (Game.EnableForceTouch)
				pressure = performance.GetPressure(out pressureOffset);

			// start dragging the container (for buff)
			if (pressure > (1 + pressureOffset) / 2)
			{
				// Clearing the entity leaves Tower null, so the buff drag carries no tower and
				// EndInteraction treats it as a towerless press.
				Dragging.Entity = null;
				StartDragging(DragParameters.Modes.Buff);
			}

			// start dragging tower/boxes
			else if (performance.TotalDrag > RequiredDragForTowerDrag)
			{
				if (Dragging.Tower == null)
				{
					// no tower/tower-box to drag from here, then
					// probably clicking on blank spot
					performance.Defer(true);
					// Dragging from empty space hands the gesture off, for example to camera
					// panning.
					return;
				}
				if (Dragging.Tower is TowerBox)
				{
					// TowerBoxes require a special gesture to open
					if (Game.Stats.EnableDragOpenGesture)
						StartDragging(DragParameters.Modes.Box);
				}
				else if (Dragging.Tower != null)
				{
					// all other towers can be dragged immediately
					StartDragging(DragParameters.Modes.Tower);
				}
			}
		}

		// if a drag has started, update accordingly
		if (Dragging.Started)
		{
			Ray mray = mcam.ScreenPointToRay(performance.CurrentPosition);
			// The previous frame's ray must be projected before MouseRay is overwritten.
			Vector3 oldMposWorld = ProjectMouseRay(Dragging.MouseRay);
			Dragging.MouseRay = mray;
			Vector3 newMposWorld = ProjectMouseRay(mray);

			// Blend factor deltaTime*30: at 60 fps it is 0.5, halving the gap to the instantaneous
			// velocity each frame. At 30 fps or slower it reaches 1 and the raw velocity is used.
			Dragging.Velocity = Vector3.Lerp(Dragging.Velocity, (newMposWorld - oldMposWorld) / Time.deltaTime, Time.deltaTime * 30);

			switch (Dragging.Mode)
			{
				default:
				case DragParameters.Modes.Entity:
					break;

				case DragParameters.Modes.Tower:
					UpdateDest();
					break;

				case DragParameters.Modes.Buff:
					// buff area
					Dragging.Stage.BuffArea(newMposWorld);
					break;

				case DragParameters.Modes.Box:
					// if the entity switched, open box and stop tracking the entity
					if (Dragging.Entity is TowerBox)
					{
						((TowerBox)Dragging.Tower).Open();
						// Clearing the entity opens each tracked box once; whichever box is found
						// under the pointer below is opened on the next update.
						Dragging.Entity = null;
					}

					// attempt to start tracking another (TowerBox) entity underneath
					var entity = GetEntityUnderRay<TowerBox>(Dragging.MouseRay);
					if (entity != null)
					{
						Dragging.Entity = entity;
					}
					break;
			}

			Scene.Instance.TimeQuality.Require(0f, 0.1f);
		}
	}

	/// <summary>
	/// With a SphereArea, the pointer is placed on a sphere around it whose radius is the source
	/// slot's distance (or the first slot's) plus 0.5. The near hit is proj stepped back along the
	/// ray by sqrt(r²-d²); r 5 and d 3 step back 4. A ray that misses the sphere falls through to
	/// the plane cases below.
	/// </summary>
	Vector3 ProjectMouseRay(Ray ray)
	{
		var stage = Dragging.Stage;
		if (stage.SphereArea != null)
		{
			var center = stage.SphereArea.position;
			var source = (Dragging.Source != null) ? Dragging.Source : stage.TowerSlots[0];
			var radius = (source.transform.position - center).magnitude + 0.5f;

			var proj = ray.ProjectTo(ray.direction, center);
			var dprev = Vector3.Distance(proj, center);
			if (dprev < radius)
			{
				return proj - ray.direction * Mathf.Sqrt(radius * radius - dprev * dprev);
			}
		}

		Vector3 planeNormal;
		float planeYOffset;
		// Plane choice in order: half a unit above the source slot, the tower area's plane, the
		// plane of the tower's parent, else world y 0.5.
		if (Dragging.Source != null)
		{
			planeNormal = Dragging.Source.transform.up;
			planeYOffset = Dragging.Source.transform.position.y + 0.5f;
		}
		else if (stage.TowerArea != null)
		{
			planeNormal = stage.TowerArea.transform.up;
			planeYOffset = Vector3.Dot(planeNormal, stage.TowerArea.transform.position);
		}
		else if (Dragging.Tower != null)
		{
			planeNormal = Dragging.Tower.transform.parent.up;
			planeYOffset = Vector3.Dot(planeNormal, Dragging.Tower.transform.position);
		}
		else
		{
			planeNormal = Vector3.up;
			planeYOffset = 0.5f;
		}
		return ray.ProjectTo(planeNormal, planeYOffset);
	}

	/// <summary>
	/// The chain allows as many follow-up merges as Game.Stats.ComboTower gives, timed from this
	/// moment.
	/// </summary>
	void BeginAutoMerge(Tower tower)
	{
		autoMergeTower = tower;
		autoMergeCount = Game.Stats.ComboTower;
		autoMergeTime = Time.time;
	}
	void CancelAutoMerge()
	{
		autoMergeTower = null;
		autoMergeCount = 0;
	}

	/// <summary>
	/// Most recent merge result, remaining follow-up merges, and time of the last merge.
	/// </summary>
	Tower autoMergeTower;
	int autoMergeCount;
	float autoMergeTime;

	public void Update()
	{
		var timeSinceMerge = Time.time - autoMergeTime;

		// if safe to merge automatically, do it
		if (autoMergeCount > 0 && autoMergeTower != null && timeSinceMerge > 0.6f)
		{
			var stage = autoMergeTower.Stage;
			if (stage != null)
			{
				// find tower nearest to this and merge
				Tower other = null;
				// Squared range, shrunk to each closer candidate so the nearest wins.
				float othrangesqr = 25; // require towers less than 5 units away...
				for (int i = 0; i < stage.Towers.Count; i++)
				{
					var tower = stage.Towers[i];
					if (tower == null || tower == autoMergeTower)
						continue;
					if (tower.Type != autoMergeTower.Type)
						continue;

					float distsqr = (tower.transform.position - autoMergeTower.transform.position).sqrMagnitude;
					if (distsqr < othrangesqr)
					{
						othrangesqr = distsqr;
						other = tower;
					}
				}

				if (other != null)
				{
					// The tower is freed from its slot before merging; if the merge fails it is
					// bound back and the chain ends.
					var currslot = stage.GetSlotForTower(autoMergeTower);
					if (currslot != null)
						currslot.Unbind(autoMergeTower);
					var newtow = stage.Merge(other, autoMergeTower);
					if (newtow == null)
					{
						if (currslot != null)
							currslot.Bind(autoMergeTower, false);
						CancelAutoMerge();
					}
					else if (newtow.Stage != autoMergeTower.Stage)
					{
						// new tower was not added to the same stage
						CancelAutoMerge();
					}
					else
					{
						autoMergeTower = newtow;
						autoMergeTime = Time.time;
						// The chain continues from the newly merged tower, one merge fewer.
						autoMergeCount--;
					}
				}
				else
				{
					CancelAutoMerge();
				}
			}
		}

		if (Dragging != null && Dragging.Started)
		{
			switch (Dragging.Mode)
			{
				default:
				case DragParameters.Modes.Buff:
					break;

				case DragParameters.Modes.Tower:
					{
						var pos = ProjectMouseRay(Dragging.MouseRay);
						var tower = Dragging.Tower;
						// The lerp factor comes from easing over time since the drag started, so
						// the tower catches up to the pointer gradually. It is then clamped into
						// the tower area.
						var speed = Easing.StatefulPowerInOut(Dragging.TimeSinceStart, Time.deltaTime, 0.2f, 2f);
						tower.transform.position = Vector3.Lerp(tower.transform.position, pos, speed);
						RestrictTowerPosition(tower);
					}
					break;
			}
		}
	}

	/// <summary>
	/// With slots, picks a drop slot; without them, picks a same-type tower under the ray. Only
	/// acts once a drag has started.
	/// </summary>
	public void UpdateDest()
	{
		if (Dragging == null || Dragging.startTime == 0)
			return;

		var stage = Dragging.Stage;
		var pos = ProjectMouseRay(Dragging.MouseRay);
		var tower = Dragging.Tower;
		if (stage.TowerSlots.Length > 0)
		{
			TowerSlot nearest = null;
			// Unlocks the previous destination before scanning; the final SetDestination locks the
			// winner.
			Dragging.SetDestination(null);

			// Candidates must beat the distance to the source slot, so dropping near home picks no
			// destination.
			float dsqr = (Dragging.Source != null) ? (pos - Dragging.Source.transform.position).sqrMagnitude : float.MaxValue;
			for (int i = 0; i < stage.TowerSlots.Length; i++)
			{
				var slot = stage.TowerSlots[i];
				if (slot == Dragging.Source)
					continue;

				var sltow = slot.Tower;

				// Occupied, unavailable slots qualify only when they hold a same-type non-box
				// tower to merge with.
				if (!slot.Available)
				{
					if (sltow == null)
						continue;
					else if (sltow is TowerBox)
						continue;
					else if (sltow.Type != tower.Type)
						continue;
				}

				// get distance to slot
				float ds = (pos - slot.transform.position).sqrMagnitude;

				// Occupied slots and the first candidate may be up to three times farther
				// (squared) than the best so far. With the source at 4, a first empty slot at 10
				// wins (10 < 12); a later empty slot at 11 loses (11 < 10 fails); an occupied
				// same-type slot at 25 still wins (25 < 30).
				bool t = (sltow != null) || (nearest == null);
				if (ds < (dsqr * (t ? 3 : 1)))
				{
					nearest = slot;
					dsqr = ds;
				}
			}

			Dragging.SetDestination(nearest);
		}
		else
		{
			var mray = Dragging.MouseRay;
			var ttow = GetEntityUnderRay<Tower>(mray, Dragging.Tower);
			if (ttow != null && ttow.Type != Dragging.Tower.Type)
				ttow = null;
			Dragging.SetDestination(ttow);
		}
	}

	/// <summary>
	/// Clamps the tower's XZ position in the tower area's local space into Area, keeping local
	/// height.
	/// </summary>
	void RestrictTowerPosition(Tower tower)
	{
		var stage = tower.Stage;

		// restrict tower position to within tower area
		if (stage.TowerArea != null)
		{
			var area = stage.TowerArea;
			var local = area.transform.InverseTransformPoint(tower.transform.position);
			if (!area.Area.Contains(local.XZ()))
			{
				local = area.Area.Clamp(local.XZ()).Y(local.y);
			}
			tower.transform.position = area.transform.TransformPoint(local);
		}
	}

	public void EndInteraction(Performance performance)
	{
		if (TowerDragVisuals != null)
		{
			// Drag visuals fade out on every release, even when no drag state exists.
			TowerDragVisuals.FadeOut();
			TowerDragVisuals = null;
		}

		if (Dragging == null)
			return;

		// see if we're dragging an entity...
		if (!Dragging.Started && Dragging.Entity != null
			&& !(Dragging.Entity is Tower))
			StartDragging(DragParameters.Modes.Entity);

		// handle entity tapped
		if (Dragging.Mode == DragParameters.Modes.Entity)
		{
			// A tapped non-tower entity receives the last ray, then the press is cleared; nothing
			// is rebound because no tower is involved.
			Dragging.Entity.NotifyTapped(Dragging.MouseRay);
			CancelInteraction(performance);
			return;
		}

		// handle tower/box tapped
		var tower = Dragging.Tower;
		// A press on a tower or box that never started dragging counts as a tap.
		if (tower != null && !Dragging.Started)
		{
			// didn't drag far
			if (performance.TotalDrag < RequiredDragForBoxOpen)
			{
				// open box
				if (tower is TowerBox)
				{
					((TowerBox)tower).Open();
				}

				// shoot tower
				else
				{
					tower.AttemptShoot();
				}
			}
			CancelInteraction(performance);
			return;
		}

		// Without a destination, the drop falls back to the source, so the tower goes home.
		var slot = Dragging.Destination;

		// no slot to drop this tower into
		if (slot == null)
			slot = Dragging.Source;

		if (tower != null)
		{
			tower.NotifyDragging(false, Dragging.Velocity);
		}
		Dragging.SetDestination(null);

		if (Sound_Drop != null)
			Sound_Drop.Play();

		if (tower != null)
		{
			var stage = Dragging.Stage;

			tower.NotifyDragging(false, Dragging.Velocity);
			var slot1 = slot as TowerSlot;
			// The merge partner is the tower in the destination slot, or the destination itself on
			// slot-less stages.
			var tower1 = slot1 != null ? slot1.Tower : slot as Tower;

			// attempt to merge
			if (tower1 != null)
			{
				// A failed merge cancels, which rebinds the tower to its source. A result on the
				// same stage starts the auto-merge chain.
				var newtow = stage.Merge(tower1, tower);
				if (newtow == null)
				{
					// CancelInteraction will bind back to the source slot
					CancelInteraction(performance);
					return;
				}
				else if (newtow.Stage == stage)
				{
					// begin auto merge sequence
					BeginAutoMerge(newtow);
				}
				tower = newtow;
			}
			// else, try to attach to slot, if available
			else if (slot1 != null)
			{
				slot1.Bind(tower, true);
			}
			else
			{
				// With neither destination nor source, the tower stays where dropped, clamped to
				// the area, and shoots.
				RestrictTowerPosition(tower);
				tower.AttemptShoot();
			}

			// unlock slot
			if (Dragging.Source != null)
				Dragging.Source.Unlock();
		}

		// No tower: a tap on empty space or a buff drag. On alien stages it targets the alien
		// entity under the ray, including non-interactable ones, but not dead or Terran units,
		// Terran spawners, towers or platforms. Otherwise it targets the ray's point on the stage
		// plane.
		if (tower == null)
		{
			var stage = this.Game.Stage;
			// if there's an alien entity under ray, then set as target
			var alienstage = stage as AlienStage;
			if (alienstage != null)
			{
				var entity = GetEntityUnderRay<AlienEntity>(Dragging.MouseRay, null, 2.25f, false);
				if (entity is IAlienDamageable)
				{
					var alien = (IAlienDamageable)entity;
					if (alien.IsDead || alien.Team == Team.Terran)
						entity = null;
				}
				if (entity is TerranSpawner)
					entity = null;
				if (entity is TerranTower)
					entity = null;
				if (entity is TerranPlatform)
					entity = null;
				if (entity != null)
				{
					alienstage.SetTargetEntity(entity);
				}
				else
				{
					alienstage.SetTargetPosition(Dragging.MouseRay.ProjectTo(alienstage.transform.up, alienstage.transform.position));
				}
			}
		}

		ClearDragging();
	}

	/// <summary>
	/// Only a started drag rebinds and unlocks the source slot and releases the destination; an
	/// unstarted press is just cleared.
	/// </summary>
	public void CancelInteraction(Performance performance)
	{
		if (Dragging != null)
		{
			// only cancel dragging if something is actually being dragged
			if (Dragging.Started)
			{
				if (Dragging.Source != null)
				{
					Dragging.Source.Unlock();
					Dragging.Source.Bind(Dragging.Tower, true);
				}
				if (Dragging.Tower != null)
					Dragging.Tower.NotifyDragging(false, Vector3.zero);
				Dragging.SetDestination(null);
			}
			ClearDragging();
		}
	}

	/// <summary>
	/// A buff drag also ends the stage's buff entity drag before state is dropped.
	/// </summary>
	void ClearDragging()
	{
		if (Dragging.Mode == DragParameters.Modes.Buff)
		{
			if (Dragging.Stage.BuffEntity != null)
				Dragging.Stage.BuffEntity.EndDrag();
		}

		Dragging = null;
	}

	/// <summary>
	/// Matches towers other than Tower that share its type; the cast means it may only run over
	/// towers.
	/// </summary>
	struct CanMerge : Stage.ISelector
	{
		public Tower Tower;

		public bool Match(MonoBehaviour obj)
		{
			return (obj != Tower && ((Tower)obj).Type == Tower.Type);
		}
	}

	/// <summary>
	/// Matches the slot whose bound tower is Tower; BeginInteraction uses it to find the source
	/// slot.
	/// </summary>
	struct IsSlot : Stage.ISelector
	{
		public Tower Tower;

		public bool Match(MonoBehaviour obj)
		{
			return ((TowerSlot)obj).Tower == Tower;
		}
	}
}
