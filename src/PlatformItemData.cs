/*
 * Holds a platform item's display name, description, icon and mineral cost.
 */
using UnityEngine;

public class PlatformItemData : MonoBehaviour
{
	public string Name = string.Empty;
	[Multiline] public string Description = string.Empty;
	public Sprite Icon;
	public int MineralCost;
}
