using System;
using UnityEngine;

[Serializable]
public struct StageMeta {
	[Serializable]
	public struct TowerMeta {
		public TowerType Type;
		public float Offset; //Rotation or Level

		public float Interval {
			get {
				return Type.Interval;
			}
		}

		//Implicit conv. to bool to determine null/not
		public static implicit operator bool (TowerMeta meta) {
			// A default TowerMeta has no Type and converts to false.
			return meta.Type != null;
		}
	}

	public TowerMeta[] Towers;
}
