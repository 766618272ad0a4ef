using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// The additive scene "DVLMode", created in code: the developer panel (UIDVLMode) with its
/// level-up, biomass and coin buttons and the ad test mode toggle. The ad space above the banner
/// takes the panel in while developer mode is on. Art is left blank.
/// </summary>
public static class DVLModeScene
{
    const int LayerUI = 5;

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

    static RectTransform Rect(string name, Transform parent)
    {
        var go = new GameObject(name);
        go.layer = LayerUI;
        var rt = go.AddComponent<RectTransform>();
        if (parent != null)
            rt.SetParent(parent, false);
        rt.anchorMin = Vector2.zero;
        rt.anchorMax = Vector2.one;
        rt.offsetMin = Vector2.zero;
        rt.offsetMax = Vector2.zero;
        return rt;
    }

    static void Label(string name, Transform parent, string text)
    {
        Rect(name, parent).gameObject.AddComponent<Text>().text = text;
    }

    static void Btn(string name, Transform parent, UnityAction onClick, string label)
    {
        var img = Rect(name, parent).gameObject.AddComponent<Image>();
        var btn = img.gameObject.AddComponent<Button>();
        btn.targetGraphic = img;
        Label("Text", img.transform, label);
        btn.onClick.AddPersistentListener(onClick);
    }
}
