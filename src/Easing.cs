using UnityEngine;

/// <summary>
/// Easing curves. The absolute forms take t in 0..1 (clamped) and return from..to. The stateful
/// forms return a per-frame lerp fraction: applied every frame as x = Lerp(x, target, f), they
/// reproduce the absolute curve from wherever x started.
/// </summary>
public static class Easing
{
    /// <summary>
    /// Starts slow and speeds up: from + (to - from) * t^power.
    /// </summary>
    public static float PowerIn(float from, float to, float power, float t)
    {
        t = Mathf.Clamp01(t);
        return from + (to - from) * Mathf.Pow(t, power);
    }

    /// <summary>
    /// Starts fast and slows down: the mirror image of PowerIn.
    /// </summary>
    public static float PowerOut(float from, float to, float power, float t)
    {
        t = Mathf.Clamp01(t);
        return from + (to - from) * (1 - Mathf.Pow(1 - t, power));
    }

    /// <summary>
    /// PowerIn over the first half and PowerOut over the second, meeting halfway at t 0.5.
    /// </summary>
    public static float PowerInOut(float from, float to, float power, float t)
    {
        t = Mathf.Clamp01(t);
        float e = t < 0.5f
            ? 0.5f * Mathf.Pow(2 * t, power)
            : 1 - 0.5f * Mathf.Pow(2 * (1 - t), power);
        return from + (to - from) * e;
    }

    /// <summary>
    /// The exact inverse of PowerInOut(0, 1, power, t): returns the t that eases to value. Example:
    /// with power 3, PowerInOut gives 0.5 * 0.4^3 = 0.032 at t 0.2, and 0.032 gives back 0.2.
    /// </summary>
    public static float LerpFromPowerInOut(float value, float power)
    {
        value = Mathf.Clamp01(value);
        return value < 0.5f
            ? 0.5f * Mathf.Pow(2 * value, 1 / power)
            : 1 - 0.5f * Mathf.Pow(2 * (1 - value), 1 / power);
    }

    /// <summary>
    /// One frame's step from current toward target, as a step along a power curve. The remaining
    /// distance d is compressed to (d + x)^(1/power), reduced by step and expanded again, so the
    /// value slows as it nears target and arrives in finite time without overshooting. Steps add
    /// up: two steps of s move as far as one of 2s. x = 0 lets large and small distances take
    /// similar times; x = 1 makes the last unit of distance close almost at once.
    /// </summary>
    public static float PowerEase(float current, float target, float power, float step, float x = 0)
    {
        float d = Mathf.Abs(target - current);
        float remaining = EaseDistance(d, power, step, x);
        return target - Mathf.Sign(target - current) * remaining;
    }

    /// <summary>
    /// PowerEase along the straight line from current to target.
    /// </summary>
    public static Vector2 PowerEase(Vector2 current, Vector2 target, float power, float step)
    {
        Vector2 delta = target - current;
        float d = delta.magnitude;
        if (d <= 0)
            return target;

        return target - delta * (EaseDistance(d, power, step, 0) / d);
    }

    private static float EaseDistance(float d, float power, float step, float x)
    {
        float compressed = Mathf.Pow(d + x, 1 / power) - step;
        float floor = Mathf.Pow(x, 1 / power);
        if (compressed <= floor)
            return 0;

        return Mathf.Pow(compressed, power) - x;
    }

    /// <summary>
    /// Per-frame fraction for PowerIn over duration, at time with this frame's dt. Before the
    /// start it is 0, and once the curve has ended it is 1, so x locks onto a moving target.
    /// </summary>
    public static float StatefulPowerIn(float time, float dt, float duration, float power)
    {
        return MakeStateful(
            PowerIn(0, 1, power, (time - dt) / duration),
            PowerIn(0, 1, power, time / duration));
    }

    /// <summary>
    /// Per-frame fraction for PowerInOut over duration. See StatefulPowerIn.
    /// </summary>
    public static float StatefulPowerInOut(float time, float dt, float duration, float power)
    {
        return MakeStateful(
            PowerInOut(0, 1, power, (time - dt) / duration),
            PowerInOut(0, 1, power, time / duration));
    }

    /// <summary>
    /// Turns two successive absolute interpolants into the fraction of the remaining way to
    /// cover this frame: (new - old) / (1 - old). Example: old 0.5 and new 0.75 give 0.5, half of
    /// what is left. An old interpolant of 1 or more gives 1.
    /// </summary>
    public static float MakeStateful(float oldT, float newT)
    {
        if (oldT >= 1)
            return 1;

        return (newT - oldT) / (1 - oldT);
    }

    /// <summary>
    /// Ease-out that runs past to and comes back. overshoot 0 is a plain cubic ease-out; 1 peaks
    /// about 4% past to, and larger values overshoot more.
    /// </summary>
    public static float BackEase(float from, float to, float overshoot, float t)
    {
        t = Mathf.Clamp01(t) - 1;
        float e = 1 + (overshoot + 1) * t * t * t + overshoot * t * t;
        return from + (to - from) * e;
    }

    /// <summary>
    /// Springy ease-out: a wobble around to that dies away by t 1. amplitude scales the overshoot
    /// (0 never passes to, 1 peaks about 44% past it with 3 half-waves), and halfWaves is the number
    /// of half oscillations.
    /// </summary>
    public static float BubbleEase(float from, float to, float amplitude, float halfWaves, float t)
    {
        t = Mathf.Clamp01(t);
        float wave = (1 + amplitude) * 0.5f * Mathf.Cos(halfWaves * Mathf.PI * t) + (1 - amplitude) * 0.5f;
        float e = 1 - (1 - t) * (1 - t) * wave;
        return from + (to - from) * e;
    }

    /// <summary>
    /// Ease-out that lands on to and bounces three times with shrinking hops. The first arc
    /// carries on below t 0: from -1/2.75 to 0 it rises from to up to from, so a drop can start
    /// with a throw upward.
    /// </summary>
    public static float Bounce(float from, float to, float t)
    {
        const float n = 7.5625f;
        const float d = 2.75f;
        float e;
        if (t < 1 / d)
            e = n * t * t;
        else if (t < 2 / d)
        {
            t -= 1.5f / d;
            e = n * t * t + 0.75f;
        }
        else if (t < 2.5f / d)
        {
            t -= 2.25f / d;
            e = n * t * t + 0.9375f;
        }
        else
        {
            t = Mathf.Min(t, 1) - 2.625f / d;
            e = n * t * t + 0.984375f;
        }
        return from + (to - from) * e;
    }
}
