using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// An empty platform that can be occupied by a tower.
/// </summary>
public class TerranPlatform : AlienEntity {
	/// <summary>
	/// If set, this item will be the one built here by default.
	/// </summary>
	public TerranPlatformItem PrefabOverride;

	/// <summary>
	/// The highlight for this platform.
	/// </summary>
	public SpriteRenderer AvailableFrame;

	/// <summary>
	/// Cached actual frame frame size.
	/// </summary>
	Vector2 frameSize;

	/// <summary>
	/// The tower instance occupying this platform.
	/// </summary>
	TerranPlatformItem towerInstance;

	/// <summary>
	/// Bot that we're constructing, if any.
	/// </summary>
	TerranBot constructingBot;

	/// <summary>
	/// The time at which we started building the tower.
	/// </summary>
	float towerBuildTime = -1;

	/// <summary>
	/// Returns true if this platform can be tapped and built on.
	/// </summary>
	public override bool CanBeInteractedWith { get {
		// Interactable only while empty. Taps on an occupied platform still open the upgrade
		// dialog.
		return towerInstance == null;
	} }

	/// <summary>
	/// Gets the team ID.
	/// </summary>
	public override int Team { get { return 0; } }

	/// <summary>
	/// Returns true if the entity is not in a functional state.
	/// </summary>
	public override bool IsDead { get {
		return false;
	} }

	/// <summary>
	/// Gets the current tower.
	/// </summary>
	public TerranPlatformItem Tower { get { return towerInstance; } }

	/// <summary>
	/// Returns true if there's a tower on this platform.
	/// </summary>
	public bool HasTower { get { return towerInstance != null; } }

	/// <summary>
	/// Gets the time since we began building our tower.
	/// </summary>
	public float TimeSinceTowerBuild { get { return HasTower ? (Time.time - towerBuildTime) : -1; } }

	/// <summary>
	/// Called when the object is initialised.
	/// </summary>
	public void Awake() {
		// Update rescales the frame from this cached size every frame, so scaling never compounds.
		frameSize = AvailableFrame.size;
	}

	/// <summary>
	/// SetParent with false keeps the old local values, so position and rotation are reset to sit
	/// the tower on the platform's origin.
	/// </summary>
	public void BindTower(TerranPlatformItem tower) {
		tower.transform.SetParent(transform, false);
		tower.transform.localPosition = Vector3.zero;
		tower.transform.localRotation = Quaternion.identity;

		towerInstance = tower;
	}

	public override void NotifyTapped(Ray mray) {
		if(towerInstance == null) {
			Stage.AlienUI.ShowBuildDlg(this);
		} else {
			Stage.AlienUI.ShowUpgradeDlg(this);
		}
		
		base.NotifyTapped(mray);
	}

	public void BeginConstruct(TerranPlatformItem prefab) {
		// Needs a free bot. With none, a message is shown and nothing is built.
		var bot = Stage.GetUnemployedBot(transform.position);

		if(bot == null) {
			Stage.AlienUI.ShowMessage("Unemployed", "Build a bot for this building!");
			return;
		}

		constructingBot = bot;
		constructingBot.BeginConstruct(this, prefab);
	}

	public void EndConstruct(TerranPlatformItem prefab) {
		// Created under the stage and registered there, then reparented onto this platform by
		// BindTower.
		var instance = prefab.Instantiate(Stage.transform, true, false);
		Stage.AddItem(instance);

		BindTower(instance);
		// Starts the frame shrink in Update.
		towerBuildTime = Time.time;
	}

	public override float GetDistance2ToRay(Ray mray) {
		return base.GetDistance2ToRay(mray) * 4f;
	}

	public void Update() {
		// The phase is offset by x, so platforms flicker out of step. It repeats every 4 s. A
		// negative remainder clamps to the start through InverseLerp.
		float timeS = (Time.time - transform.position.x * 1.2f) % 4;
		float towerMul = 1;

		// Scale down when a tower is built.
		if(towerBuildTime != -1) {
			// The frame shrinks from full size to zero over 0.2 s after the build,
			// then stays at zero.
			towerMul *= TimeSinceTowerBuild >= 0.2f ? 0 : Easing.PowerIn(1, 0, 2, Mathf.InverseLerp(0, 0.2f, TimeSinceTowerBuild));
		}

		// Apply flickering.
		if(towerMul > 0) {
			// Skipped once the frame has shrunk away. Otherwise it dips the scale between 1 and
			// 0.95.
			towerMul *= Easing.PowerInOut(1, 0.95f, 2, Mathf.InverseLerp(0, 0.2f, timeS) * Mathf.InverseLerp(0.4f, 0.2f, timeS));
		}
		
		// The cached size keeps the result relative to the authored size.
		AvailableFrame.size = frameSize * towerMul;
	}
}
