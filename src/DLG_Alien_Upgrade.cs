using UnityEngine;

/// <summary>
/// Alien's upgrade dialog.
/// </summary>
public class DLG_Alien_Upgrade : DialogBox {
	/// <summary>
	/// The current platform being build on.
	/// </summary>
	private TerranPlatform platform;

	/// <summary>
	/// Initialises the dialog to use the specified platform.
	/// </summary>
	public void Initialise(TerranPlatform platform) {
		// Only the platform is stored. Nothing else is set up.
		this.platform = platform;
	}
}
