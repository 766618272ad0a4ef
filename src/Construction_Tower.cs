/*
 * Plain object pairing a TerranPlatform with the item prefab given to Initialise; Stage is read
 * through the platform, so Initialise must run first.
 */
using System;
using UnityEngine;

public class Construction_Tower
{
	[NonSerialized]
	public TerranPlatform Platform;

	[NonSerialized]
	public TerranPlatformItem Prefab;

	public AlienStage Stage
	{
		get
		{
			return Platform.Stage;
		}
	}

	public void Initialise(TerranPlatform platform, TerranPlatformItem prefab)
	{
		Platform = platform;
		Prefab = prefab;
	}
}
