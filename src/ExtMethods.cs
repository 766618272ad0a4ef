using UnityEngine;

/// <summary>
/// Instance-syntax helpers for Unity types. Ray and Rect helpers live in RayExt and RectEx.
/// </summary>
public static class ExtMethods
{
    public static Vector2 XY(this Vector3 v)
    {
        return new Vector2(v.x, v.y);
    }

    /// <summary>
    /// The ground-plane part of a world vector.
    /// </summary>
    public static Vector2 XZ(this Vector3 v)
    {
        return new Vector2(v.x, v.z);
    }

    /// <summary>
    /// Lifts a ground-plane vector back to 3D at height y: (x, y) becomes (x, y, this.y).
    /// </summary>
    public static Vector3 Y(this Vector2 v, float y = 0)
    {
        return new Vector3(v.x, y, v.y);
    }

    public static Vector3 Z(this Vector2 v, float z)
    {
        return new Vector3(v.x, v.y, z);
    }

    /// <summary>
    /// A copy of the colour with its alpha replaced.
    /// </summary>
    public static Color SetA(this Color c, float a)
    {
        c.a = a;
        return c;
    }

    /// <summary>
    /// Puts the component's object on layer, and with recursive every object below it too.
    /// </summary>
    public static void SetLayer(this Component c, int layer, bool recursive = false)
    {
        c.gameObject.layer = layer;
        if (!recursive)
            return;

        Transform t = c.transform;
        for (int i = 0; i < t.childCount; i++)
            t.GetChild(i).SetLayer(layer, true);
    }

    /// <summary>
    /// prefab.Instantiate(parent, activate, worldPositionStays): the same as UnityExt.Instantiate.
    /// </summary>
    public static T Instantiate<T>(this T original, Transform parent, bool activate = true, bool worldPositionStays = false) where T : Component
    {
        return UnityExt.Instantiate(original, parent, activate, worldPositionStays);
    }
}
