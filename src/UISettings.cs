/*
 * Runs the settings panel. On enable it copies stored settings into whichever controls are set and
 * restarts the entrance animation. Each frame it animates the panel and checks the code field, and
 * change handlers write values back and log analytics. Toggling the three switches in a fixed
 * order reveals the code field.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.UI;

public class UISettings : MonoBehaviour
{
	public Slider SLD_MusicVolume;
	public Slider SLD_SoundVolume;
	public Toggle TGL_ScreenShake;
	public Toggle TGL_BannerNotif;
	public Toggle TGL_BannerAds;
	public InputField INPUT_Code;
	public Button BTN_Reset;

	public Image DimPanel;
	public RectTransform Panel;
	private RectTransformInfo panelInfo;
	private float activationTime;

	public float TimeSinceActivation { get { return Time.time - activationTime; } }

	public void OnEnable()
	{
		if (SLD_MusicVolume != null)
		{
			SLD_MusicVolume.value = Scene.Instance.Settings.GetMusicVolume();
		}

		if (SLD_SoundVolume != null)
		{
			SLD_SoundVolume.value = Scene.Instance.Settings.GetSoundVolume();
		}

		if (TGL_ScreenShake != null)
		{
			TGL_ScreenShake.isOn = Scene.Instance.Settings.GetScreenShake();
		}

		if (TGL_BannerNotif != null)
		{
			TGL_BannerNotif.isOn = Scene.Instance.Settings.GetNotifications();
		}

		if (TGL_BannerAds != null)
		{
			TGL_BannerAds.isOn = Scene.Instance.Settings.GetBannerAds();
		}

		activationTime = Time.time;
		Scene.Instance.TimeQuality.Require(0f, 0.5f);
	}

	public void LateUpdate()
	{
		//animation
		if (panelInfo == null)
		{
			panelInfo = new RectTransformInfo(Panel);
		}

		// The panel scales in over 0.15 s and slides up from -500 over 0.5 s. The reset button
		// pops in between 1 and 1.7 s.
		var scaleTime = Mathf2.Unlerp(0f, 0.15f, TimeSinceActivation);
		var offsetTime = Mathf2.Unlerp(0f, 0.5f, TimeSinceActivation);
		panelInfo.Transform.localScale = Vector3.one * Easing.PowerOut(0f, 1f, 3f, scaleTime);
		panelInfo.Offset = new Vector2(0f, Easing.PowerOut(-500f, 0f, 8f, offsetTime));

		DimPanel.color = DimPanel.color.SetA(Easing.PowerOut(0f, 0.7058824f, 2f, scaleTime));

		BTN_Reset.transform.localScale = Vector3.one * Easing.PowerOut(0f, 1f, 6f, Mathf.InverseLerp(1f, 1.7f, TimeSinceActivation));

		if (INPUT_Code != null && INPUT_Code.isActiveAndEnabled)
		{
			// When CheckCodeField returns true the field is cleared, so the same text is not
			// checked again.
			if (UISInApp.CheckCodeField(INPUT_Code.text))
			{
				INPUT_Code.text = string.Empty;
			}
		}
	}

	public void MusicVolume_Changed(float value)
	{
		Scene.Instance.Settings.SetMusicVolume(value);
	}

	public void SoundVolume_Changed(float value)
	{
		Scene.Instance.Settings.SetSoundVolume(value);
	}

	public void ScreenShake_Changed(bool value)
	{
		// The event is logged only for a real change; the tap is recorded either way.
		if (value != Scene.Instance.Settings.GetScreenShake())
		{
			Analytics.CustomEvent("setting", new Dictionary<string, object> { { "type", "sshake" }, { "value", value } });
		}

		Scene.Instance.Settings.SetScreenShake(value);
		NotifyTapItem(0);
	}

	public void Notifications_Changed(bool value)
	{
		if (value != Scene.Instance.Settings.GetNotifications())
		{
			Analytics.CustomEvent("setting", new Dictionary<string, object> { { "type", "notificationa" }, { "value", value } });
		}

		Scene.Instance.Settings.SetNotifications(value);
		NotifyTapItem(1);
	}

	public void BannerAds_Changed(bool value)
	{
		if (value != Scene.Instance.Settings.GetBannerAds())
		{
			Analytics.CustomEvent("setting", new Dictionary<string, object> { { "type", "bannerads" }, { "value", value } });
		}

		Scene.Instance.Settings.SetBannerAds(value);
		NotifyTapItem(2);
	}

	/// <summary>
	/// Entries are toggle indices: 0 is screen shake, 1 is notifications and 2 is banner ads.
	/// </summary>
	private int[] tapPattern = new int[] {
		0, 1, 2, 1, 2, 1, 0, 0, 0
	};

	private int tapProgress;
	private void NotifyTapItem(int v)
	{
		// A wrong tap resets progress to 0 even when it matches the first entry: at progress 3
		// (expecting 1), tapping 0 leaves progress at 0, not 1. After all nine matches the code
		// field is shown, and the next tap restarts the count.
		if (tapProgress < tapPattern.Length && tapPattern[tapProgress] == v)
		{
			tapProgress += 1;
		}
		else
		{
			tapProgress = 0;
		}

		if (tapProgress >= tapPattern.Length)
		{
			INPUT_Code.gameObject.SetActive(true);
		}
	}
}
