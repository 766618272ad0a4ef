using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Wobbles its children when tapped on.
/// </summary>
public class TapWobble : AlienEntity, INotifyRayPreview {
	/// <summary>
	/// Cached child rotations.
	/// </summary>
	Quaternion[] rotations;

	/// <summary>
	/// The time at which we were last tapped.
	/// </summary>
	float tapTime = -1;

	/// <summary>
	/// Returns true if the entity can be interacted with.
	/// </summary>
	public override bool CanBeInteractedWith { get { return false; } }

	/// <summary>
	/// Gets the team ID.
	/// </summary>
	public override int Team { get { return -1; } }

	/// <summary>
	/// Returns true if the entity is not in a functional state.
	/// </summary>
	public override bool IsDead { get { return false; } }

	/// <summary>
	/// Gets the time since we were last tapped.
	/// </summary>
	public float TimeSinceTap { get { return Time.time - tapTime; } }

	/// <summary>
	/// Called when the object is initalised.
	/// </summary>
	public void Awake() {
		// Caches each child's resting local rotation; the wobble is applied on top of these, so
		// children return to the same pose. Children added after Awake are not wobbled.
		rotations = new Quaternion[transform.childCount];

		for(int r = 0; r < rotations.Length; ++r) {
			rotations[r] = transform.GetChild(r).localRotation;
		}
	}

	/// <summary>
	/// Called when the object is updated.
	/// </summary>
	public void Update() {
		// A tapTime of -1 means never tapped; float.MaxValue keeps the wobble branch from running.
		float timeS = tapTime == -1 ? float.MaxValue : TimeSinceTap;

		if(timeS < 1) {
			for(int r = 0; r < rotations.Length; ++r) {
				var child = transform.GetChild(r);
				// Each child gets a higher frequency (20, 25, 30...), so neighbouring children
				// swing out of phase.
				int offset = r * 5;

				// Up to 10 degrees about local Z, scaled by an envelope easing from 1 to 0 over
				// the first 0.7 s.
				child.localRotation =
					Quaternion.AngleAxis(10 * Mathf.Sin((20 + offset) * timeS) *
						Easing.PowerOut(1, 0, 4, Mathf.InverseLerp(0, 0.7f, timeS)), Vector3.forward) * rotations[r];
			}
		}
	}

	/// <summary>
	/// Preview the ray.
	/// </summary>
	public void NotifyRayPreview(Ray mray) {
		float dist = mray.DistanceSqrTo(transform.position);

		// A squared distance of 0.25 means the ray passes within 0.5 units.
		if(dist < 0.25f) {
			tapTime = Time.time;
		}
	}

	/// <summary>
	/// Scaling the squared distance by 16 is the same as reporting the distance four times larger.
	/// </summary>
	public override float GetDistance2ToRay(Ray mray) {
		return base.GetDistance2ToRay(mray) * 4f * 4f;
	}
}
