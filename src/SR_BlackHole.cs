/*
 * Scene root for the black hole visuals: on Start it attaches itself under the black hole of stage
 * 3. UpdateVisuals, called with a level, animates a set of pulsing, spinning planes and shows one
 * more level visual for each level above one. The static helpers require the scene by name and
 * fetch its instance.
 */
using UnityEngine;

public class SR_BlackHole : SceneRoot<SR_BlackHole> {

	public const string SceneName = "BlackHoleData";

	// prefabs and settings
	public MeshRenderer[] Planes;
	public Transform[] LevelVisuals;
	public Color[] PlaneColours;
	public float TurnSpeed = 30;

	// special methods
	public void Start() {
		StageBlackHole stage = Game.Instance.Stages[3] as StageBlackHole;
		var hole = stage.BlackHole;
		transform.SetParent(hole.transform, false);
	}
	public void UpdateVisuals( int level ) {
		for ( int p = 0 ; p < Planes.Length ; p++ ) {
			var plane = Planes[p];
			var npTransform = plane.transform;
			// Each plane cycles every 3 s, offset by p/Planes.Length so the planes are evenly
			// staggered; scale eases from 18 to 6 and is kept above zero.
			float fTime = Mathf.Repeat(Time.time / 3 + (float)p / Planes.Length, 1);
			npTransform.localScale = Vector3.one * Mathf.Max(0.0001f, Easing.PowerOut(18, 6, 3, fTime));
			npTransform.localRotation = Quaternion.AngleAxis(Time.time * TurnSpeed + p * 360 / Planes.Length, Vector3.forward);
			Color cNew = plane.material.color;
			// Alpha is the product of a rise over the first half of the cycle and a fall over the
			// second half.
			cNew.a = Easing.PowerInOut(0, 1, 2, Mathf2.Unlerp(0, 0.5f, fTime)) * Easing.PowerInOut(1, 0, 2, Mathf2.Unlerp(0.5f, 1, fTime));
			Material material = plane.material;
			material.color = cNew;
			// PlaneColours needs at least three entries.
			material.SetColor("_Color1", Color.Lerp(PlaneColours[0], PlaneColours[1], 0.5f + 0.5f * Mathf.Sin(p * 4 + Time.time * 0.6f)));
			material.SetColor("_Color2", Color.Lerp(PlaneColours[1], PlaneColours[2], 0.5f + 0.5f * Mathf.Sin(p * 4 + Time.time * 1)));
			material.SetColor("_Color3", Color.Lerp(PlaneColours[2], PlaneColours[0], 0.5f + 0.5f * Mathf.Sin(p * 4 + Time.time * 0.2f)));
		}

		// levels
		for ( int i = 0 ; i < LevelVisuals.Length ; i++ ) {
			var visual = LevelVisuals[i];
			if ( visual != null ) {
				// Visual i shows only when level > i + 1; for example, level 3 shows indices 0 and
				// 1.
				visual.gameObject.SetActive(level > i + 1);
				if ( visual.gameObject.activeInHierarchy ) {
					visual.localRotation *= Quaternion.AngleAxis(Time.deltaTime * 60, Vector3.forward);
				}
			}
		}
	}

	// static utils
	private static bool attemptedLoad = false;
	public static new bool Require() {
		return SceneRoot<SR_BlackHole>.Require(SceneName, ref attemptedLoad);
	}
	public static new SR_BlackHole RequireStage() {
		if ( !Require() ) {
			return null;
		}
		return GetInstance();
	}
	public static new SR_BlackHole GetInstance() {
		return SceneRoot<SR_BlackHole>.GetInstance(SceneName);
	}


}
