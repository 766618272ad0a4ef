/*
 * A dialog that shows income earned while away. Biomass counts up from zero after showing, coins
 * are shown only for a positive amount over at least one day, and some objects are visible only
 * while this box is foremost.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class DLG_IdleIncome : DialogBox
{
	public GameObject[] EnableIfForeground;

	private double biomass;
	private double coins;
	public Text TXT_Biomas;

	public RectTransform RT_Coins;
	public Text TXT_Coins;
	public Text TXT_CoinsDesc;
	[NonSerialized]
	private string coinsTxt;

	public void Initialise(double _biomass, double _coins, int days)
	{
		biomass = _biomass;
		coins = _coins;

		// The description's first text is kept as a template, so {{Days}} can be replaced again on
		// later calls.
		if (coinsTxt == null)
		{
			coinsTxt=TXT_CoinsDesc.text;
		}

		bool showCoins=coins > 0 && days > 0;
		TXT_Biomas.text = "+0";
		RT_Coins.gameObject.SetActive(showCoins);
		if (showCoins)
		{
			TXT_Coins.text = UIGEarth.StringifyCost(coins);
			// One day gives "1 day" and three days give "3 days".
			TXT_CoinsDesc.text= coinsTxt.Replace("{{Days}}", days.ToString() + (days == 1 ? " day" : " days"));
		}
	}

	public void Update()
	{
		base.Update();

		var isForeGround = IsForeground;
		for (int i=0;i<EnableIfForeground.Length;i++)
		{
			EnableIfForeground[i].SetActive(isForeGround);
		}

		// Mathf.InverseLerp clamps, so the count holds at 0 until 0.5 s after showing. It then
		// eases to the full biomass by 1 s.
		TXT_Biomas.text = "+"+UIGEarth.StringifyCost(biomass * Easing.PowerOut(0, 1, 2, Mathf.InverseLerp(0.5f, 1f, TimeSinceShown)));
	}
}
