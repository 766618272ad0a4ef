using UnityEngine;

/// <summary>
/// Alien's build dialog.
/// </summary>
public class DLG_Alien_Build : DialogBox {
	/// <summary>
	/// The label element for the title of the platform item.
	/// </summary>
	public UnityEngine.UI.Text TXT_Title;

	/// <summary>
	/// The label element for the description of the platform item.
	/// </summary>
	public UnityEngine.UI.Text TXT_Message;

	/// <summary>
	/// The label element for the cost of the platform item.
	/// </summary>
	public UnityEngine.UI.Text TXT_Cost;

	/// <summary>
	/// The image element for the icon of the platform item.
	/// </summary>
	public UnityEngine.UI.Image IMG_Icon;

	/// <summary>
	/// The current platform being build on.
	/// </summary>
	private TerranPlatform platform;

	/// <summary>
	/// Cached prefab.
	/// </summary>
	private TerranPlatformItem prefab;

	/// <summary>
	/// Initialises the dialog to use the specified platform and prefab.
	/// If the prefab is left out, the platform's prefab override is used.
	/// </summary>
	public void Initialise(TerranPlatform platform, TerranPlatformItem prefab = null) {
		// The prefab is chosen in order: the argument, then the platform's override, then the
		// stage's tower prefab.
		if(prefab == null) {
			var stage = platform.Stage;
			prefab = platform.PrefabOverride;

			if(prefab == null) {
				prefab = stage.TowerPrefab;
			}
		}

		this.platform = platform;
		this.prefab = prefab;

		// The dialog text and icon come from the chosen prefab's metadata.
		var meta = prefab.Metadata;

		TXT_Title.text = "Construct " + meta.Name;
		TXT_Message.text = meta.Description;
		TXT_Cost.text = meta.MineralCost.ToString();
		IMG_Icon.sprite = meta.Icon;
	}

	/// <summary>
	/// Constructs the tower on the target platform.
	/// </summary>
	public void Construct() {
		// The platform is cleared after use, so repeated presses before Initialise is called again
		// do nothing.
		if(platform == null) {
			return;
		}

		// Construct and bind to creation step.
		platform.BeginConstruct(prefab);

		platform = null;
		Hide();
	}
}
