using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// An item that lives on top of a platform.
/// </summary>
public abstract class TerranPlatformItem : AlienEntity {
	/// <summary>
	/// Metadata for this platform item.
	/// </summary>
	public PlatformItemData Metadata;

	/// <summary>
	/// Scaling the squared distance by 4 is the same as doubling the distance to the ray.
	/// </summary>
	public override float GetDistance2ToRay(Ray mray) {
		return base.GetDistance2ToRay(mray) * 2f * 2f;
	}
}
