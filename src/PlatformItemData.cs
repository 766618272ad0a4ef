using System.Diagnostics;
using System.Runtime.CompilerServices;
using System;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Random = System.Random;

public class PlatformItemData : MonoBehaviour
{
	public string Name = string.Empty;
	[Multiline] public string Description = string.Empty;
	public Sprite? Icon;
	public int MineralCost;
}
