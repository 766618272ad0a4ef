/*
 * Scene root that, on Start, clones GlobeMesh under every earth pivot of Game. Its static helpers
 * require the scene through SceneRoot with this type's own attemptedLoad flag and return the
 * instance, with RequireStage giving null when Require fails.
 */
using UnityEngine;

public class SR_EarthGlobe : SceneRoot<SR_EarthGlobe> {

	public const string SceneName = "EarthGlobe";

	// prefabs and settings
	public MeshRenderer GlobeMesh;

	// special methods
	public void Start() {
		var game = Game.Instance;
		for ( int l = 0 ; l < game.EarthPivots.Length ; l++ ) {
			UnityExt.Instantiate(GlobeMesh, game.EarthPivots[l], true, false);
		}
	}

	// static utils
	private static bool attemptedLoad = false;
	public static new bool Require() {
		return SceneRoot<SR_EarthGlobe>.Require(SceneName, ref attemptedLoad);
	}
	public static new SR_EarthGlobe RequireStage() {
		if ( !Require() ) {
			return null;
		}
		return GetInstance();
	}
	public static new SR_EarthGlobe GetInstance() {
		return SceneRoot<SR_EarthGlobe>.GetInstance(SceneName);
	}


}
