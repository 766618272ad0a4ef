/*
 * Drives speech bubbles for a fixed set of characters. BeginSpeech writes a character's text and
 * adds a SpeechInstance to ActiveInstances. Each frame Update shows only the characters with an
 * instance in the list and animates bubbles in or out from the time since the instance last
 * changed state. Update removes instances 0.3 s after they end, and a pointer press ends every
 * active speech.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;


public class DialogManager : MonoBehaviour, IPointerDownHandler
{
	[Serializable]
	public class SpeechInstance
	{
		public DCharacter Character;
		public string Text;

		private bool isActive;
		private float activeTime;

		/// <summary>
		/// With the default of -1 the tap cue appears as soon as the speech begins.
		/// </summary>
		public float Duration = -1;
		public bool Sound;

		public SpeechInstance(DCharacter character, string text, float duration = -1)
		{
			Character = character;
			Text = text;
			Duration = duration;
		}

		public bool IsActive { get { return isActive; } }
		public float TimeSinceActive { get { return Time.time - activeTime; } }

		/// <summary>
		/// The timer restarts on deactivation too, so TimeSinceActive also times the closing
		/// animation.
		/// </summary>
		public void SetActive(bool active)
		{
			isActive = active;
			activeTime = Time.time;
		}
	}

	public DCharacter[] Characters;
	public List<SpeechInstance> ActiveInstances = new List<SpeechInstance>();
	public float GameYOffset = 150;
	public UIGEarth GameUI; // Hack: WE should have a proper GUI manager system.
	public AudioSourceRandomizer Sound_Dialog;
	public float HmmDelay = 0.8f;

	public bool IsActive {
		get {
			for (int i = 0; i < ActiveInstances.Count; i++)
			{
				if (ActiveInstances[i].IsActive) return true;
			}
			return false;
		}
	}

	public DCharacter GetCharacter(string name)
	{
		// Returns the first character with a matching name, or null when none matches.
		for (int i = 0; i < Characters.Length; i++) if (Characters[i].Name == name) return Characters[i];
		return null;
	}

	public SpeechInstance BeginSpeech(DCharacter avatar, string text, float duration = -1, bool sound = true)
	{
		return BeginSpeech(new SpeechInstance(avatar, text, duration) { Sound=sound });
	}

	public SpeechInstance BeginSpeech(SpeechInstance speech)
	{
		DCharacter avatar=speech.Character;
		avatar.SpeechText.text = speech.Text;
		// Only offset if an offset is configured.
		if (GameYOffset > 0)
		{
			RectTransform rt=(RectTransform)avatar.transform;
			// When the game UI is active, the avatar's bottom edge is raised by GameYOffset;
			// otherwise it is set to 0.
			rt.offsetMin = new Vector2(rt.offsetMin.x,
				GameUI != null && GameUI.IsActive ? GameYOffset : 0);
		}
		ActiveInstances.Add(speech);
		speech.SetActive(true);
		// Running Update at once enables the avatar and applies the first animation frame.
		Update();

		if (Sound_Dialog != null) Sound_Dialog.Play();

		Scene.Instance.TimeQuality.Require(0, 0.5f);
		return speech;
	}

	public void End(SpeechInstance instance)
	{
		instance.SetActive(false);
	}

	public void Update()
	{
		for (int i = 0; i < Characters.Length; i++)
		{
			DCharacter c = Characters[i];
			// Disable avatares that are not in use.
			int active = 0;
			for (int j = 0; j < ActiveInstances.Count; j++) if (ActiveInstances[j].Character == Characters[i]) active++;
			// Instances that are ending still count here, so their avatar stays visible until they
			// are removed.
			c.gameObject.SetActive(active > 0);
		}

		for (int i = 0; i < ActiveInstances.Count; i++)
		{
			SpeechInstance instance = ActiveInstances[i];
			float timeActive = instance.TimeSinceActive;
			DCharacter character = instance.Character;
			RectTransform bubble = character.SpeechBubble;
			Vector3 unityOne = Vector3.one;

			// Sound?
			if (timeActive-Time.deltaTime < HmmDelay && timeActive >= HmmDelay && instance.Sound)
			{
				AudioSourceRandomizer snd = character.Sound_Default;
				if (snd != null) snd.Play();
			}

			// Tap to continue?
			if (character.TapCue != null)
			{
				character.TapCue.gameObject.SetActive(timeActive > instance.Duration);
				// The cue's alpha ramps over the half second after Duration.
				character.TapCue.color = character.TapCue.color.SetA(Mathf2.Unlerp(0, 0.5f, timeActive - instance.Duration));
			}


			if (instance.IsActive)
			{
				// Bubble show.
				character.Avatar.transform.localScale = unityOne * Easing.BackEase(0, 1, 0.2f, Mathf2.Unlerp(0, 0.25f, timeActive));
				// Negative values slide the bubble up from below. A positive overshoot instead
				// stretches it vertically, so a yOff of 30 gives a y scale of 1.1.
				float yOff = Easing.BubbleEase(-400, 0, 0.5f, 2, Mathf2.Unlerp(0, 0.8f, timeActive));
				SetOffsetMin(bubble, new Vector2(0, Mathf.Min(0, yOff)));
				bubble.localScale = new Vector3(1, 1 + Mathf.Max(0, yOff) / 300, 1);
				character.Group.alpha = Mathf2.Unlerp(0, 0.2f, timeActive);
			}
			else
			{
				// Bubble end.
				character.Avatar.transform.localScale = unityOne * Easing.PowerIn(1, 0, 3, Mathf2.Unlerp(0.05f, 0.3f, timeActive));
				SetOffsetMin(bubble, new Vector2(0, Easing.PowerIn(0, -300, 3, Mathf2.Unlerp(0, 0.2f, timeActive))));
				bubble.localScale = new Vector3(1, Easing.PowerIn(1, 0.9f, 2, Mathf2.Unlerp(0, 0.2f, timeActive)), 1);
				// Alpha falls from 1 toward 0 over 0.3 s, matching the time after which the
				// instance is removed.
				character.Group.alpha = Mathf2.Unlerp(0.3f, 0, timeActive);
			}

			if (instance.IsActive) continue;

			if (timeActive > 0.3f)
			{
				// Only ended instances are removed, and decrementing i keeps the next one from
				// being skipped.
				ActiveInstances.RemoveAt(i--);
			}
		}
	}

	private void SetOffsetMin(RectTransform bubble, Vector2 offMin)
	{
		// The rect's size is kept by moving offsetMax by the same amount as offsetMin.
		Vector2 size = bubble.offsetMax - bubble.offsetMin;
		bubble.offsetMin = offMin;
		bubble.offsetMax = offMin + size;
	}

	public void OnPointerDown(PointerEventData eventData)
	{
		CancelSpeech();
	}

	public void CancelSpeech()
	{
		// Only active speeches are ended. Ones already closing keep their timer instead of
		// restarting their exit animation.
		for (int i=0;i<ActiveInstances.Count;i++) if (ActiveInstances[i].IsActive) ActiveInstances[i].SetActive(false);
		Scene.Instance.TimeQuality.Require(0, 0.3f);
	}
}
