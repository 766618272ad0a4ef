using UnityEngine;

/// <summary>
/// The authored layout of a RectTransform, captured when this is created, so animations can move
/// the rect relative to where it was laid out.
/// </summary>
public class RectTransformInfo
{
    public readonly RectTransform Transform;
    public readonly Vector2 AnchorMin;
    public readonly Vector2 OffsetMin;
    public readonly Vector2 OffsetMax;

    private CanvasGroup group;

    public RectTransformInfo(RectTransform transform)
    {
        Transform = transform;
        AnchorMin = transform.anchorMin;
        OffsetMin = transform.offsetMin;
        OffsetMax = transform.offsetMax;
    }

    /// <summary>
    /// Slides the rect by this much from its authored offsets, keeping its size.
    /// </summary>
    public Vector2 Offset
    {
        set
        {
            Transform.offsetMin = OffsetMin + value;
            Transform.offsetMax = OffsetMax + value;
        }
    }

    /// <summary>
    /// Fades the rect and everything under it, through a CanvasGroup that is added on first use
    /// when the object has none.
    /// </summary>
    public float Alpha
    {
        set
        {
            if (group == null)
            {
                group = Transform.GetComponent<CanvasGroup>();
                if (group == null)
                    group = Transform.gameObject.AddComponent<CanvasGroup>();
            }
            group.alpha = value;
        }
    }
}
