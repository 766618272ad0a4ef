using UnityEngine;
using UnityEngine.Audio;

/// <summary>
/// The player's options, kept in PlayerPrefs. Volumes are handed on to the mixer, banner ads to the
/// advert manager, and notifications to Notifications.
/// </summary>
public class Settings : MonoBehaviour
{
	private const string PP_MusicVolume = "SET_MusicVolume";
	private const string PP_SoundVolume = "SET_SoundVolume";
	private const string PP_ScreenShake = "SET_ScreenShake";
	private const string PP_Notifications = "SET_Notifications";
	private const string PP_BannerAds = "SET_BannerAds";
	private const string PP_DvlMode = "SET_DvlMode";
	private const string PP_EnableSaves = "SET_EnableSaves";

	/// <summary>
	/// The game's mixer, whose exposed "MusicVolume" and "SoundVolume" follow the stored volumes.
	/// </summary>
	public AudioMixer Mixer;

	public void Start()
	{
		SetMixerVolume("MusicVolume", GetMusicVolume());
		SetMixerVolume("SoundVolume", GetSoundVolume());
	}

	public float GetMusicVolume()
	{
		return PlayerPrefs.GetFloat(PP_MusicVolume, 1f);
	}

	public void SetMusicVolume(float value)
	{
		PlayerPrefs.SetFloat(PP_MusicVolume, value);
		PlayerPrefs.Save();
		SetMixerVolume("MusicVolume", value);
	}

	public float GetSoundVolume()
	{
		return PlayerPrefs.GetFloat(PP_SoundVolume, 1f);
	}

	public void SetSoundVolume(float value)
	{
		PlayerPrefs.SetFloat(PP_SoundVolume, value);
		PlayerPrefs.Save();
		SetMixerVolume("SoundVolume", value);
	}

	public bool GetScreenShake()
	{
		return GetBool(PP_ScreenShake, true);
	}

	public void SetScreenShake(bool value)
	{
		SetBool(PP_ScreenShake, value);
	}

	public bool GetNotifications()
	{
		return GetBool(PP_Notifications, true);
	}

	/// <summary>
	/// Turning notifications on asks for permission; turning them off clears any pending ones.
	/// </summary>
	public void SetNotifications(bool value)
	{
		SetBool(PP_Notifications, value);
		if (value)
			Notifications.RequestPermission();
		else
			Notifications.Clear();
	}

	/// <summary>
	/// Banner ads are opt-in: off until the player turns them on.
	/// </summary>
	public bool GetBannerAds()
	{
		return GetBool(PP_BannerAds, false);
	}

	public void SetBannerAds(bool value)
	{
		SetBool(PP_BannerAds, value);
		Scene.Instance.Advertisements.SetBannerEnabled(value);
	}

	public bool GetDvlMode()
	{
		return GetBool(PP_DvlMode, false);
	}

	public void SetDvlMode(bool value)
	{
		SetBool(PP_DvlMode, value);
	}

	public bool GetEnableSaves()
	{
		return GetBool(PP_EnableSaves, true);
	}

	/// <summary>
	/// The mixer takes decibels: a volume of 1 is 0 dB, 0.1 is -20 dB, and 0 is silent (-80 dB).
	/// </summary>
	private void SetMixerVolume(string name, float value)
	{
		if (Mixer != null)
			Mixer.SetFloat(name, Mathf.Log(Mathf.Max(value, 0.0001f), 10) * 20);
	}

	private static bool GetBool(string key, bool defaultValue)
	{
		return PlayerPrefs.GetInt(key, defaultValue ? 1 : 0) != 0;
	}

	private static void SetBool(string key, bool value)
	{
		PlayerPrefs.SetInt(key, value ? 1 : 0);
		PlayerPrefs.Save();
	}
}
