/*
 * Interval timer whose elapsed time grows only through Update; Expired reports when elapsed time
 * reaches Interval, and Reset, Expire, Trigger or SetTime then move it.
 */
using System;
using UnityEngine;
using UnityExtensions;
using static ExtMethods;
using Random = UnityEngine.Random;

[Serializable]
public struct Repeater
{
    public float Interval;
    public TimeSpan Timer;

    public Repeater(float interval, float t = 0)
    {
        Interval = interval;
        Timer = TimeSpan.FromSeconds(t);
    }

    public float TimeSince
    {
        get => (float)Timer.TotalSeconds;
        set => Timer = TimeSpan.FromSeconds(value);
    }
    public float TimeTill => Interval - TimeSince;

    public bool Expired => TimeSince >= Interval;
    public void Reset() => Timer = TimeSpan.Zero;
    /// <summary>
    /// Keeps the overshoot past Interval but caps it at minTime of the interval. Example: Interval
    /// 2, elapsed 2.3 gives min(1, 0.3) = 0.3; elapsed 5 gives min(1, 3) = 1.
    /// </summary>
    public void Trigger(float minTime = 0.5f) => Timer = TimeSpan.FromSeconds(Mathf.Min(Interval * minTime, (float)Timer.TotalSeconds - Interval));
    public void SetTimeN(float t) => SetTime(t * Interval);
    public void SetTime(float t) => Timer = TimeSpan.FromSeconds(t);
    public void Expire() => Timer = TimeSpan.FromSeconds(Interval);
    /// <summary>
    /// True only on the frame that crossed time, which holds if Update advanced the timer by this
    /// frame's deltaTime.
    /// </summary>
    public bool PassedFrame(float time) => TimeSince > time && TimeSince - UnityEngine.Time.deltaTime <= time;

    public void Update(TimeSpan dt) => Timer += dt;

    public override string ToString() => TimeSince + " / " + Interval;
}
