using UnityEngine;

/// <summary>
/// A stage entity told of the world ray under every press, before TowerDrag picks what it holds.
/// </summary>
public interface INotifyRayPreview
{
	void NotifyRayPreview(Ray ray);
}
