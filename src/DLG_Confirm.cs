/*
 * A yes/no dialog whose callback receives true only from Confirm. Show, Hide and Confirm all route
 * through ObserveResult, which clears the callback before calling it, so each callback fires at
 * most once. Show(Action) first reports false to any pending callback and then stores the new one.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class DLG_Confirm : DialogBox
{
	public Action<bool> OnResult;

	public UIStoreAction.RemoteString[] RemoteStrings;

	public new void Awake()
	{
		base.Awake();
		// The handler is subscribed and then run once, so the remote strings are filled
		// immediately. OnDestroy removes the same handler.
		RemoteSettings.Updated += RemoteSettings_Updated;
		RemoteSettings_Updated();
	}

	public void OnDestroy()
	{
		RemoteSettings.Updated -= RemoteSettings_Updated;
	}

	private void RemoteSettings_Updated()
	{
		for (int i = 0; i < RemoteStrings.Length; i++) RemoteStrings[i].Update();
	}

	public void Show(Action<bool> onResult)
	{
		Show();
		OnResult=onResult;
	}

	public override void Show()
	{
		ObserveResult(false);
		base.Show();
	}

	public override void Hide()
	{
		ObserveResult(false);
		base.Hide();
	}

	public void Confirm()
	{
		ObserveResult(true);
		base.Hide();
	}

	private void ObserveResult(bool result)
	{
		Action<bool> c = OnResult;
		OnResult = null;
		if (c != null) c(result);
	}
}
