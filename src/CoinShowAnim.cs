using UnityEngine;

/// <summary>
/// Flies a coin from where it was won to the coin counter, with CoinUIZoomer's flight: its Prefab
/// is the coin icon.
/// </summary>
public class CoinShowAnim : CoinUIZoomer {

	const float Duration = 1f;

	/// <summary>
	/// coin marks the start: the flight leaves from its place after delay, and coin is removed
	/// then.
	/// </summary>
	public void AddItem( Transform coin, float delay ) {
		var from = new Position { Space = coin.parent, LocalOffset = coin.localPosition };
		AddInstance( from, Game.Instance.GameUI.TXT_Coins.transform, delay, Duration, 1 );
		Destroy( coin.gameObject, delay );
	}

}
