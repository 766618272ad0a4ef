using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Platform item that spawns units on tap.
/// </summary>
public class TerranSpawner : TerranPlatformItem {
	/// <summary>
	/// The prefab of the unit to spawn.
	/// </summary>
	public TerranUnit UnitPrefab;

	/// <summary>
	/// Spawn position.
	/// </summary>
	public Transform SpawnPoint;

	/// <summary>
	/// Current spawned unit.
	/// </summary>
	TerranUnit unitInstance;

	/// <summary>
	/// The time at which this spawner was last opened.
	/// </summary>
	float openTime;

	/// <summary>
	/// Light around the spawner that pulsates.
	/// </summary>
	public SpriteRenderer GlowRenderer;

	/// <summary>
	/// Base animator.
	/// </summary>
	public Animator Animator;

	/// <summary>
	/// Time at which we last changed can-interact state.
	/// </summary>
	private float canInteractTime = -1;

	/// <summary>
	/// Returns true if this platform can be tapped and built on.
	/// </summary>
	public override bool CanBeInteractedWith { get {
		// Only one spawned unit at a time. Never interactable without a prefab.
		return unitInstance == null && UnitPrefab != null;
	} }

	/// <summary>
	/// Gets the team ID.
	/// </summary>
	public override int Team { get { return 0; } }

	/// <summary>
	/// Returns true if the entity is not in a functional state.
	/// </summary>
	public override bool IsDead { get { return false; } }

	/// <summary>
	/// Gets the time since we were open.
	/// </summary>
	public float TimeSinceOpen { get { return Time.time - openTime; } }

	/// <summary>
	/// Gets the time since this spawner became interactable.
	/// </summary>
	public float TimeSinceCanInteract { get { return Time.time - canInteractTime; } }

	public override void NotifyTapped(Ray mray) {
		// Taps do nothing without a prefab or while a spawned unit exists.
		if(UnitPrefab == null) {
			return;
		}

		if(unitInstance == null) {
			openTime = Time.time;

			// Animate.
			if(Animator != null) {
				Animator.Play("Opening");
			}

			var instance = UnitPrefab.Instantiate(Stage.transform, true, false);
			var pos = SpawnPoint != null ? SpawnPoint : transform;

			instance.transform.position = pos.position;
			instance.transform.rotation = pos.rotation;
			Stage.AddItem(instance);

			// The unit waits in Holding. Update sends it jumping once the opening has run for 0.8
			// s.
			instance.BeginHold();

			unitInstance = instance;
		}
	}

	public void Update() {
		// Trigger ready state.
		if((canInteractTime == -1) == CanBeInteractedWith) {
			canInteractTime = CanBeInteractedWith ? Time.time : -1;
		}

		if(Animator != null) {
			// Ready plays only from Idle, after more than a second of being interactable.
			if(Animator.GetCurrentAnimatorStateInfo(0).IsName("Idle")
					&& CanBeInteractedWith
					&& TimeSinceCanInteract > 1) {
				Animator.Play("Ready");
			}
		}

		// Bind spawned bots.
		if(unitInstance != null
				&& unitInstance.State == TerranUnit.States.Holding
				&& TimeSinceOpen > 0.8f
				&& !unitInstance.IsBusy) {
			var pos = SpawnPoint != null ? SpawnPoint : transform;

			if(unitInstance is TerranBot) {
				// Bots land on a random point 1.2 units around the spawn point. Other units land
				// 0.6 units in front of it. BeginJump leaves Holding, so this fires once per unit.
				unitInstance.BeginJumpAroundPoint(pos.position.XZ().Y(0), 1.2f, 1.2f);
			} else {
				unitInstance.BeginJumpAroundPoint(pos.TransformPoint(0, 0, 0.6f).XZ().Y(0), 0, 0);
			}
		}

		if(GlowRenderer != null) {
			var col = GlowRenderer.color;

			// Alpha swings around 0.8 by 0.2 with a 2 s period, faded in between 1.0 and
			// 1.3 s after the spawner became interactable.
			if(CanBeInteractedWith) {
				// OK to spawn: pulse the glow.
				col.a = (0.8f + 0.2f * Mathf.Sin(Time.time * Mathf.PI)) * Mathf.InverseLerp(1.0f, 1.3f, TimeSinceCanInteract);

				GlowRenderer.enabled = true;
				GlowRenderer.color = col;
			} else if(GlowRenderer.enabled) {
				// Not OK to spawn
				col.a = Easing.PowerOut(col.a, 0, 2, Time.deltaTime * 3);
				GlowRenderer.color = col;

				// Disabling once nearly transparent stops this fade branch from running every
				// frame.
				GlowRenderer.enabled = col.a > 0.001f;
			}
		}
	}
}
