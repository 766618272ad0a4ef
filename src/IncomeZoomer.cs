using UnityEngine;

/// <summary>
/// Flies biomass from where it was earned to the biomass counter, with CoinUIZoomer's flight: its
/// Prefab is the biomass icon.
/// </summary>
public class IncomeZoomer : CoinUIZoomer {

	/// <summary>
	/// item marks the start: the flight leaves from its place after delay, and item is removed
	/// then.
	/// </summary>
	public void AddItem( Transform item, float duration, float delay ) {
		var from = new Position { Space = item.parent, LocalOffset = item.localPosition };
		AddInstance( from, Game.Instance.GameUI.TXT_BioMass.transform, delay, duration, 1 );
		Destroy( item.gameObject, delay );
	}

}
