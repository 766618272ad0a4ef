/*
 * Keeps a target number (value) and a separately eased display number (valueF) that Update moves
 * toward the target each frame. ValueD reads the display number minus any pending modifiers, so an
 * amount added through CreateModifier is credited to the display at once but held back until its
 * delay ends, then revealed linearly over its duration. Set snaps the display to the target.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;
using static ExtMethods;

[Serializable]
public class AnimatedField
{
    [SerializeField] private double value;
    public double Value { get => value; set => this.value = value; }
    /// <summary>
    /// Displayed number; it lags behind value and also already includes modifier amounts not yet
    /// revealed.
    /// </summary>
    [HideInInspector] private double valueF;

    public long ValueD
    {
        get
        {
            double valueL = valueF;
            for (int i = 0; i < modifiers.Count; i++)
            {
                var mod = modifiers[i];
                // InverseLerp(Duration, 0, elapsed) is 1 - elapsed/Duration clamped to 0..1, so it
                // stays 1 before StartTime. Example: amount 100, duration 2, one second in gives p
                // = 0.5 and 50 is still held back; a duration of 0 gives p = 0 and the modifier is
                // dropped at once.
                float p = Mathf.InverseLerp(mod.Duration, 0, Time.time - mod.StartTime);
                if (p <= 0)
                {
                    // i-- re-checks the element that shifts into this index.
                    modifiers.RemoveAt(i--);
                    continue;
                }
                valueL -= mod.Amount * p;
            }
            return (long)Math.Floor(valueL);
        }
    }

    public void Update(float dt)
    {
        // Gaps over 5000 use the other PowerEase arguments.
        if (Math.Abs(valueF - value) > 5000)
        {
            valueF = Easing.PowerEase((float)valueF, (float)value, 8, dt * 5, 0);
        }
        else
        {
            valueF = Easing.PowerEase((float)valueF, (float)value, 7, dt * 3, 1);
        }
    }
    public void Set()
    {
        valueF = (long)Math.Floor(value);
    }

    public struct Modifier
    {
        public double Amount;
        public float StartTime;
        public float Duration;
    }
    private readonly List<Modifier> modifiers = new List<Modifier>();

    public void CreateModifier(double amount, float delay, float duration)
    {
        valueF += amount;
        modifiers.Add(new Modifier()
        {
            Amount = amount, StartTime = Time.time + delay, Duration = duration
        });
    }
}
