using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The additive scene "MenuScene", created in code: its SR_MenuAnimation root and the sky that the
/// menu borrows to draw behind its panel. Art is left blank: the sky is an empty image.
/// </summary>
public static class MenuScene
{
    const int LayerUI = 5;

    public static void Create()
    {
        var root = new GameObject("MenuScene").AddComponent<SR_MenuAnimation>();

        var sky = new GameObject("SkyScene");
        sky.layer = LayerUI;
        var rt = sky.AddComponent<RectTransform>();
        rt.SetParent(root.transform, false);
        rt.anchorMin = Vector2.zero;
        rt.anchorMax = Vector2.one;
        rt.offsetMin = Vector2.zero;
        rt.offsetMax = Vector2.zero;
        sky.AddComponent<Image>();
        root.RT_SkyScene = rt;
    }
}
