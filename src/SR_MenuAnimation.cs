/*
 * Scene root exposing the menu's RT_SkyScene; its static helpers require the scene by name with
 * this type's own attemptedLoad flag and return null from RequireStage if Require fails.
 */
using UnityEngine;

public class SR_MenuAnimation : SceneRoot<SR_MenuAnimation> {

	public const string SceneName = "MenuScene";

	// prefabs and settings
	public RectTransform RT_SkyScene;

	// static utils
	private static bool attemptedLoad = false;
	public static new bool Require() {
		return SceneRoot<SR_MenuAnimation>.Require(SceneName, ref attemptedLoad);
	}
	public static new SR_MenuAnimation RequireStage() {
		if ( !Require() ) {
			return null;
		}
		return GetInstance();
	}
	public static new SR_MenuAnimation GetInstance() {
		return SceneRoot<SR_MenuAnimation>.GetInstance(SceneName);
	}


}
