using UnityEngine;
using UnityEngine.UI;
using static MainScene;

/// <summary>
/// The additive scene "DVLMode", created in code: the developer panel (UIDVLMode) with its
/// level-up, biomass and coin buttons and the ad test mode toggle. The ad space above the banner
/// takes the panel in while developer mode is on. Art is left blank.
/// </summary>
public static class DVLModeScene
{
    public static void Create()
    {
        var panel = Rect("DVLMode", null).gameObject.AddComponent<UIDVLMode>();
        Btn("DVL_LevelUp", panel.transform, panel.DBG_LevelUp, "Level up");
        Btn("DVL_Bio", panel.transform, panel.DBG_Bio, "Biomass");
        Btn("DVL_Coin", panel.transform, panel.DBG_Coin, "Coins");

        // Shows the ad test mode; UIDVLMode sets it every frame.
        var tglImg = Rect("DVL_Ads", panel.transform).gameObject.AddComponent<Image>();
        var tgl = tglImg.gameObject.AddComponent<Toggle>();
        tgl.targetGraphic = tglImg;
        Label("Label", tgl.transform, "Ad test");
        panel.TGL_Ads = tgl;
    }
}
