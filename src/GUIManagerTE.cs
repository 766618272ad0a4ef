/*
 * A GUI manager that adapts the canvas reference resolution to the screen's physical size and
 * switches the audio mixer snapshot between the game page and menus. It also fades a full-screen
 * intro image over the first three seconds, and handles the back action by closing dialogs before
 * deferring to pages.
 */
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;

public class GUIManagerTE : GUIManager
{
	public DialogBox[] Dialogs;
	public UIMenu Menu;

	public AudioMixer Mixer;

	public CanvasScaler Scaler;
	public Image WhiteIntro;

	public bool EnableDPIScaling = true;

	private Vector2 scalerRes;

	public void Awake()
	{
		if (Scaler != null)
		{
			// The first reference resolution is kept as the base, because Update overwrites it
			// every frame.
			scalerRes = Scaler.referenceResolution;
		}
	}

	public override void NotifyTransition(UIPage oldPage, UIPage newPage)
	{
		base.NotifyTransition(oldPage, newPage);
		AudioMixerSnapshot ss = Mixer.FindSnapshot(newPage is UIGEarth ? "Full" : "Menu");
		ss.TransitionTo(0.3f);
	}

	public override void Update()
	{
		float dpi = Screen.dpi;
		// A dpi of 0 means unknown, so scaling is skipped.
		if (Scaler != null && dpi > 0)
		{
			var val = scalerRes;
			if (EnableDPIScaling)
			{
				float width  = Screen.width  / dpi;
				float height = Screen.height / dpi;
				// The screen size in inches times 320 is clamped between the base and twice the
				// base. With a base width of 800, a 1440 px screen at 240 dpi is 6 in, which gives
				// 1920 and clamps to 1600. A larger reference makes UI elements smaller on screen.
				val.x = Mathf.Clamp(width * 320, val.x, val.x*2);
				val.y = Mathf.Clamp(height * 320, val.y, val.y*2);
			}
			Scaler.referenceResolution = val;
		}

		base.Update();
	}

	public void LateUpdate()
	{
		// This fade-in is really only for Standalone, can remove this on other platforms, canvas should be just open with a black background.
		float time = Mathf2.Unlerp(0, 3f, Time.timeSinceLevelLoad);
		WhiteIntro.enabled = time < 1;
		if (WhiteIntro.enabled)
		{
			float t2=Mathf2.Unlerp(0, 0.1f, Time.timeSinceLevelLoad);
			Color c = Color.white;
			c=Color.Lerp(Color.black, Color.white, t2);
			// During the first 0.1 s the image turns from black to white at full alpha. After that
			// its alpha is 0, and the whole colour is scaled down as the 3 s fade runs.
			c.a= t2 >= 1 ? 0 : 1;
			c*=Easing.PowerOut(1f, 0f, 2, time);
			WhiteIntro.color = c;
		}
	}

	public override void SendBack()
	{
		// Only the first showing dialog in array order is hidden, one per back press.
		for (int i = 0; i < Dialogs.Length; i++)
		{
			if (Dialogs[i].IsShowing)
			{
				Dialogs[i].Hide();
				return;
			}
		}
		// If the active page handles back itself, nothing else happens. Otherwise the menu opens,
		// unless it is already active.
		if (Active != null && Active.SendBack())
		{
		}
		else if (Menu != null && !Menu.IsActive)
		{
			Menu.NavigateToSelf();
		}
	}
}
