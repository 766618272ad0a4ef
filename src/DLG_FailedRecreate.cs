/*
 * Confirm dialog whose details text replaces the {{Level}} placeholder with the required critical
 * mass each time it is enabled.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class DLG_FailedRecreate : DLG_Confirm
{
	private string details;

	public Text TXT_Details;

	public void Awake()
	{
		// The label's starting text is kept as a template, so the placeholder is still there on
		// every later enable.
		details=TXT_Details.text;
	}

	public void OnEnable()
	{
		TXT_Details.text = details.Replace("{{Level}}", Scene.Instance.Game.Stats.RequiredCriticalMass.ToString());
	}
}
