/*
 * Plays an optional AudioSourceRandomizer when a UI element is pressed and another when it is
 * released. It also adds null-tolerant extension methods that play a randomizer, optionally at a
 * position with pitch shift and volume.
 */
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Random = System.Random;
using UnityEngine.EventSystems;

public class AudioPointerDown : UIBehaviour, IPointerDownHandler, IPointerUpHandler
{
	public AudioSourceRandomizer? DownAudio;
	public AudioSourceRandomizer? UpAudio;

	public void OnPointerDown(PointerEventData eventData)
	{
		if (DownAudio != null) DownAudio.Play();
	}

	public void OnPointerUp(PointerEventData eventData)
	{
		if (UpAudio != null) UpAudio.Play();
	}
}

/// <summary>
/// Lets callers write field.PlayOrNull() instead of a null check at each call site.
/// </summary>
public static class AudioSourceRandomizerExt
{
	public static void PlayOrNull(this AudioSourceRandomizer? item)
	{
		if (item != null) item.Play();
	}
	
	public static void PlayOrNull(this AudioSourceRandomizer? item, Vector3 pos, float pitchShift = 0, float volume = 1)
	{
		if (item != null) item.Play(pos, pitchShift, volume);
	}
}
