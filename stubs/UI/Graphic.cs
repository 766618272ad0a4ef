// Stand-in for the Unity engine: UI graphics (Graphic, MaskableGraphic, Image, Text, TextAnchor), inert but storing what is set.
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public enum TextAnchor { UpperLeft = 0, MiddleLeft = 3, MiddleCenter = 4 }
}

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : UIBehaviour
    {
        [SerializeField] Color m_Color = Color.white;
        [SerializeField] Material m_Material;
        [SerializeField] bool m_RaycastTarget = true;

        public Color color { get { return m_Color; } set { m_Color = value; } }
        public Material material { get { return m_Material; } set { m_Material = value; } }
        public bool raycastTarget { get { return m_RaycastTarget; } set { m_RaycastTarget = value; } }
        public RectTransform rectTransform { get { return transform as RectTransform; } }

        // Unity tweens the canvas renderer's colour, not `color`; nothing is drawn here.
        public void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha) { }
    }

    public abstract class MaskableGraphic : Graphic
    {
    }

    public class Image : MaskableGraphic
    {
        [SerializeField] Sprite m_Sprite;
        [SerializeField] float m_FillAmount = 1f;

        public Sprite sprite { get { return m_Sprite; } set { m_Sprite = value; } }
        public float fillAmount { get { return m_FillAmount; } set { m_FillAmount = Mathf.Clamp01(value); } }
    }

    public class Text : MaskableGraphic
    {
        const int FontSize = 14;

        [SerializeField] string m_Text = "";
        [SerializeField] TextAnchor m_Alignment = TextAnchor.UpperLeft;

        public string text { get { return m_Text; } set { m_Text = value ?? ""; } }
        public TextAnchor alignment { get { return m_Alignment; } set { m_Alignment = value; } }

        // An estimate at Unity's default font size: characters half of it wide, wrapped at the rect's width, lines
        // 1.15 font sizes high.
        public float preferredHeight
        {
            get
            {
                float width = rectTransform != null ? rectTransform.rect.width : 0f;
                int perLine = width > 0 ? Mathf.Max(1, (int)(width / (FontSize * 0.5f))) : int.MaxValue;
                int lines = 0;
                foreach (var para in m_Text.Split('\n'))
                    lines += para.Length == 0 ? 1 : (para.Length - 1) / perLine + 1;
                return lines * FontSize * 1.15f;
            }
        }
    }
}
