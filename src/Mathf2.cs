/*
 * Scalar and vector helpers for rubber-band limits, ray projection and normalising a value into a
 * range. Constrain compresses overshoot past a range with a root curve, and Unconstrain is its
 * inverse. SoftClamp relies on that pair: it undoes the compression, applies a movement, then
 * compresses again.
 */
using UnityEngine;

public class Mathf2
{
    public Mathf2()
    {
    }

    public static Vector2 Constrain(Vector2 value, Rect bounds, float power = 2)
    {
        return new Vector2(
            Constrain(value.x, bounds.xMin, bounds.xMax, power),
            Constrain(value.y, bounds.yMin, bounds.yMax, power));
    }

    public static float Constrain(float value, float min, float max, float power = 2)
    {
        if (value < min)
            return min - (Mathf.Pow(min - value + 1, 1 / power) - 1);
        else if (value > max)
            return Mathf.Pow(value - max + 1, 1 / power) - 1 + max;

        return value;
    }

    public static Vector2 Unconstrain(Vector2 value, Rect bounds, float power = 2)
    {
        return new Vector2(
            Unconstrain(value.x, bounds.xMin, bounds.xMax, power),
            Unconstrain(value.y, bounds.yMin, bounds.yMax, power));
    }

    public static float Unconstrain(float value, float min, float max, float power = 2)
    {
        if (value < min)
            return min - (Mathf.Pow(min - value + 1, power) - 1);
        else if (value > max)
            return Mathf.Pow(value - max + 1, power) - 1 + max;

        return value;
    }

    public static Vector2 SoftClamp(Vector2 value, Vector2 amount, Rect bounds, float power = 2)
    {
        return new Vector2(
            SoftClamp(value.x, amount.x, bounds.xMin, bounds.xMax, power),
            SoftClamp(value.y, amount.y, bounds.yMin, bounds.yMax, power));
    }

    public static float SoftClamp(float value, float amount, float min, float max, float power = 2)
    {
        // An empty or inverted range returns the input as it is, without adding amount.
        if (min >= max) return value;

        value = Unconstrain(value, min, max, power);
        value += amount;
        value = Constrain(value, min, max, power);

        return value;
    }

    public static Vector3 ProjectToY(Vector3 origin, Vector3 direction, float yConst)
    {
        // direction.y must be non-zero; the result is the point on the line whose y equals yConst.
        return origin + direction * (yConst - origin.y) / direction.y;
    }

    public static Vector3 ProjectToY(Ray ray, float yConst)
    {
        return ProjectToY(ray.origin, ray.direction, yConst);
    }

    public static float Unlerp(float min, float max, float value)
    {
        return Mathf.Clamp01((value - min) / (max - min));
    }

    public static float UnlerpUnclamped(float min, float max, float value)
    {
        return ((value - min) / (max - min));
    }

    public static float Fact(float value, float interval)
    {
        // The wrap is based on Floor, so negative values also land in range: Fact(-1, 3) = -1 -
        // (-1 * 3) = 2.
        value -= Mathf.Floor(value / interval) * interval;

        return value;
    }
}
