/*
 * A purchase dialog that plays the bought item's animation and counts up the amount gained.
 * InitialiseAndShow replaces any previous animation, shows the box and applies a modifier to
 * biomass or coins. LateUpdate then steps the counter text and plays a tick sound on each change.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Playables;

public class DLG_IAPFlashy : DialogBox
{
	public Text TXT_Description;
	public RectTransform AnimationContainer;

	private PlayableDirector instance;

	public AudioSourceRandomizer Sound_BeginTick;
	public AudioSourceRandomizer Sound_Tick;

	private double amount;
	private string counterFormat;
	private bool hasTickStarted;
	public Text TXT_Counter;

	public void InitialiseAndShow(UISInApp_Item item, int resourceId, double amount, string counterFormat)
	{
		// Destroy old.
		if (instance != null)
		{
			// The previous animation is destroyed so that repeated purchases do not stack copies
			// in the container.
			Destroy(instance.gameObject);
			instance = null;
		}

		// Spawn new.
		instance = item.Playable.Instantiate(AnimationContainer, true, false);
		// Hold keeps the last frame on screen after the timeline ends.
		instance.extrapolationMode = DirectorWrapMode.Hold;
		RectTransform ctrRT=(RectTransform)instance.transform;
		// Anchors at 0 and 1 with zero offsets stretch the animation to fill the container.
		ctrRT.anchorMin = Vector2.zero;
		ctrRT.anchorMax = Vector2.one;
		ctrRT.offsetMin = ctrRT.offsetMax = Vector2.zero;

		// Set data
		if (TXT_Description != null)
		{
			TXT_Description.text = item.Item.Data.Description;
		}

		Show();

		// Id 0 applies to biomass and id 1 to coins. Any other id applies no modifier.
		switch (resourceId)
		{
		case 0:
			Game.Instance.BioMassField.CreateModifier(amount, 1f, 1f);
			break;
		case 1:
			Game.Instance.CoinsField.CreateModifier(amount, 1f, 1f);
			break;
		}

		TXT_Counter.gameObject.SetActive(amount > 0 );
		// Counter is for when we want to show how much gain. More polished is not showing anything.
		this.counterFormat = counterFormat;

		this.amount = amount;

		// This is reset so the first counter change plays the begin sound rather than a tick.
		hasTickStarted = false;
	}

	public void LateUpdate()
	{
		if (TXT_Counter != null && TXT_Counter.gameObject.activeSelf)
		{
			// t stays at 0 for the first second after showing and reaches 1 at two seconds. At 1.5
			// s it is 0.5, so half the amount is shown.
			float t=Mathf.InverseLerp(0, 1, TimeSinceShown - 1.0f);
			string value = counterFormat.Replace("{0}", UIGEarth.StringifyCost(amount * t, false));

			// Sounds play only when the shown string changes. Once t reaches 1 the text stops
			// changing and the ticks stop.
			if (TXT_Counter.text != value)
			{
				TXT_Counter.text = value;

				if (!hasTickStarted)
				{
					Sound_BeginTick.PlayOrNull();
					hasTickStarted = true;
				}
				else
				{
					Sound_Tick.PlayOrNull();
				}
			}
		}
	}

}
