/*
 * Measures where this UI element and a second RectTransform sit on screen, as viewport rectangles
 * taken from the parent canvas's world camera, refreshed when UpdateBounds is called during play.
 */
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;

public class UICameraBounds : LayoutGroup
{
    Canvas canvas;

    public RectTransform FullRT;
    public Rect FullRect;
    public Rect CurrentRect;

    public void OnEnable()
    {
        base.OnEnable();
        // Cached on each enable; UpdateBounds does nothing while no parent canvas is found.
        canvas = GetComponentInParent<Canvas>();
    }

    public void UpdateBounds()
    {
        if (!Application.isPlaying)
        {
            return;
        }
        if (canvas == null)
        {
            return;
        }
        var rt = (RectTransform)transform;
        CurrentRect = GetViewportRect(rt);
        FullRect = GetViewportRect(FullRT);
    }

    /// <summary>
    /// Moves the rect's min and max corners to world space, then to viewport coordinates (0 to 1
    /// across the view), so a rect covering the left half gives (0,0)-(0.5,1).
    /// </summary>
    Rect GetViewportRect(RectTransform rt)
    {
        var cam = canvas.worldCamera;
        var r = rt.rect;
        var min = rt.TransformPoint(r.min);
        var max = rt.TransformPoint(r.max);

        min = cam.WorldToViewportPoint(min);
        max = cam.WorldToViewportPoint(max);

        return Rect.MinMaxRect(min.x, min.y, max.x, max.y);
    }

    /// <summary>
    /// These overrides are empty, so the group arranges no children.
    /// </summary>
    public override void CalculateLayoutInputVertical()
    {

    }

    public override void SetLayoutHorizontal()
    {

    }

    public override void SetLayoutVertical()
    {

    }
}
