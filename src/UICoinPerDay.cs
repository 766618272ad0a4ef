/*
 * Shows the daily coin amount with a countdown to the next UTC day and a matching progress fill,
 * and hides them when no daily coins are due.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class UICoinPerDay : MonoBehaviour 
{	
	#region Public Variables

    public UIGEarth GameUI;

    public Transform CoinTimer;

    public Image Progress;
    public Text Amount;
    public Text Timer;

	#endregion

	#region Private Variables

    private int hash = int.MaxValue;

	#endregion

	#region Public Functions
	
	public void Update()
	{
        Game game = GameUI.Game;

        int coins = game.Stats.DailyCoins;
        CoinTimer.gameObject.SetActive(coins > 0);

        if (CoinTimer.gameObject.activeInHierarchy)
        {
            // An hour of -1 marks cheated time: the timer reads "--" and the fill is empty.
            int hour = game.IsTimeCheated ? -1 : (DateTime.UtcNow.Hour);
            int newHash = coins.GetHashCode() + hour.GetHashCode();
            if (newHash != hash)
            {
                Amount.text = "+" + coins;
                // At UTC hour 20 this reads "3h", with the fill at 20/24, about 0.83.
                Timer.text = hour < 0 ? "--" : (23-hour) + "h";
                Progress.fillAmount = hour < 0 ? 0 : hour / 24f;
            }
        }
	}

	#endregion
}
