/*
 * A dialog that shows the stats of a local save and a cloud save side by side and reports one
 * result through OnResult. Confirming local or cloud hides through base.Hide, so that path reports
 * only its own choice. Any other close goes through the overridden Hide and reports Cancel.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class DLG_CloudConflict : DialogBox
{
	[Serializable]
	public class ItemTexts
	{
		public Text DeviceName;
		public Text Date;
		public Text Bio;
		public Text Coin;
		public Text ActiveTime;
	}

	public enum Results
	{
		Cancel,
		Local,
		Cloud,
	}

	public Action<Results> OnResult;

	public ItemTexts LocalTexts;
	public ItemTexts CloudTexts;

	public void InitialiseAndShow(GameMeta local, GameMeta cloud, Action<Results> onResult)
	{
		OnResult = onResult;
		StringifyStats(local, LocalTexts);
		StringifyStats(cloud, CloudTexts);

		base.Show();
	}

	void StringifyStats(GameMeta game, ItemTexts texts)
	{
		// DeviceName is the only label that may be unassigned. The other four labels are written
		// without a check.
		if (texts.DeviceName) texts.DeviceName.text =game.DeviceName;
		texts.Bio.text      =UIGEarth.StringifyCost((long)game.Biomass);
		texts.Coin.text     =UIGEarth.StringifyCost((long)game.Coins);
		// The date is written as day/month/year with no zero padding.
		texts.Date.text     =game.UpdateTime.Day + "/" + game.UpdateTime.Month + "/" + game.UpdateTime.Year;
		texts.ActiveTime.text=UIGEarth.StringifyTime(game.PlayTime);
	}

	public override void Hide()
	{
		if (OnResult != null) OnResult(Results.Cancel);
		base.Hide();
	}

	public void ConfirmLocal()
	{
		if (OnResult != null) OnResult(Results.Local);
		base.Hide();
	}

	public void ConfirmCloud()
	{
		if (OnResult != null) OnResult(Results.Cloud);
		base.Hide();
	}
}
