using UnityEngine;

public static class RectEx
{
    /// <summary>
    /// Lerps position and size: t 0 gives a, 1 gives b.
    /// </summary>
    public static Rect Lerp(Rect a, Rect b, float t)
    {
        return new Rect(
            Mathf.Lerp(a.x, b.x, t),
            Mathf.Lerp(a.y, b.y, t),
            Mathf.Lerp(a.width, b.width, t),
            Mathf.Lerp(a.height, b.height, t));
    }

    /// <summary>
    /// Component-wise sum of position and size, for accumulating weighted rects.
    /// </summary>
    public static Rect Add(Rect a, Rect b)
    {
        return new Rect(a.x + b.x, a.y + b.y, a.width + b.width, a.height + b.height);
    }

    /// <summary>
    /// Grows the rect by a margin on each side, with y up as in a RectTransform's rect, so top
    /// moves yMax. Example: (0, 0, 10, 10) expanded by 100, 0, 100, 0 is (-100, 0, 210, 10).
    /// </summary>
    public static Rect Expand(this Rect r, float left, float top, float right, float bottom)
    {
        return new Rect(r.x - left, r.y - bottom, r.width + left + right, r.height + top + bottom);
    }

    /// <summary>
    /// The point at a normalized position: (0, 0) is the min corner and (1, 1) the max corner.
    /// Values outside 0..1 give points outside the rect.
    /// </summary>
    public static Vector2 Lerp(this Rect r, Vector2 normalized)
    {
        return r.Lerp(normalized.x, normalized.y);
    }

    public static Vector2 Lerp(this Rect r, float nx, float ny)
    {
        return new Vector2(r.x + r.width * nx, r.y + r.height * ny);
    }

    /// <summary>
    /// The nearest point of the rect to p.
    /// </summary>
    public static Vector2 Clamp(this Rect r, Vector2 p)
    {
        return new Vector2(Mathf.Clamp(p.x, r.xMin, r.xMax), Mathf.Clamp(p.y, r.yMin, r.yMax));
    }
}
