/*
 * Blends a stack of timed values into one result, newest first. Add pushes an item that fades in,
 * and Remove sets one fading out. GetValue gives each item in turn a share of the weight still
 * left, based on its eased activation, and passes the shares to Append to build a Res. Covered
 * items that are fading out, or any covered item when AutoDestroy is set, are pruned there. Timing
 * reads Time.time, so results move from frame to frame with no other calls.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class SummationStack<Itm, Res>
{
    #region Delegates

    /// <summary>
    /// Called once per contributing item with its weight; res starts at default(Res), and the
    /// weights of one GetValue come to about 1.
    /// </summary>
    public delegate Res AppendDelegate(Res res, Itm value, float amount);

    public delegate float EaseFunctionDelegate(float lerp);

    #endregion Delegates

    #region Types

    [Serializable]
    public struct Item
    {
        public float StartTime;
        /// <summary>
        /// Positive: fade-in length; 0: full at once; negative: fading out over the absolute value
        /// from StartTime, which also marks the item removable.
        /// </summary>
        public float Duration;
        public Itm Value;

        public float TimeSinceStart { get { return Time.time - StartTime; } }

        /// <summary>
        /// Example: Duration 0.5 gives 0.5 at 0.25 s after start, and Duration -0.5 gives 1 +
        /// 0.25/-0.5 = 0.5 at the same time. Only a NaN Duration reaches the last branch.
        /// </summary>
        public float Activation
        {
            get
            {
                // Normal activation
                if (Duration == 0) return 1;
                // Fading in
                else if (Duration > 0) return Mathf.Clamp01(TimeSinceStart / Duration);
                // Fading out
                else if (Duration < 0) return Mathf.Clamp01(1 + (TimeSinceStart / Duration));
                // Well now we got in trouble
                else return float.NaN;
            }
        }

        public bool Active
        {
            get { return Duration >= 0 ? TimeSinceStart > 0 : TimeSinceStart < -Duration; }
        }

        public bool Remove
        {
            get { return Duration < 0; }
        }
    }

    #endregion Types

    #region Variables

    public EaseFunctionDelegate EaseFunction;
    public AppendDelegate Append;
    public bool AutoDestroy;

    public List<Item> Items = new List<Item>();

    #endregion Variables

    public SummationStack(AppendDelegate appendFn, EaseFunctionDelegate easeFn = null)
    {
        this.Append = appendFn;
        this.EaseFunction = easeFn;
    }

    #region Properties

    public Itm CurrentValue { get { return Items.Count > 0 ? Items[0].Value : default(Itm); } }

    #endregion Properties

    #region Methods

    /// <summary>
    /// Add extra damage, smoothly fading in over 'duration'
    /// </summary>
    public void Add(Itm value, float delay = 0, float duration = 0.5f)
    {
        // At index 0 the new item takes weight before older ones; a delay keeps its activation at
        // 0 until StartTime.
        Item newDmg = new Item() { Value = value, StartTime = Time.time + delay, Duration = duration };
        Items.Insert(0, newDmg);
    }

    /// <summary>
    /// Remove extra damage, smoothly fading out over 'duration'.
    /// </summary>
    public void Remove(Itm value, float duration = -1)
    {
        int a = 0;

        // When ReflectExt.IsValueType reports false, items are matched by reference, otherwise
        // with Equals; the search starts at index 0, so the newest match is taken.
        if (!ReflectExt.IsValueType(typeof(Itm)))
        {
            for (; a < Items.Count; a++)
            {
                if (object.ReferenceEquals(Items[a].Value, value))
                    break;
            }
        }
        else
        {
            for (; a < Items.Count; a++)
            {
                Item i = Items[a];
                if (i.Value.Equals(value)) break;
            }
        }

        if (a >= Items.Count)
        {
            Debug.LogError(value + " not found!");
            return;
        }

        var i2 = Items[a];
        // A negative duration keeps the item's own length for the fade-out. Zero becomes
        // -float.Epsilon, so the item still counts as removable and its activation drops to 0
        // right after.
        if (duration >= 0)
            i2.Duration = duration;
        i2.StartTime = Time.time;
        i2.Duration = -Mathf.Abs(i2.Duration);
        if (i2.Duration >= 0) i2.Duration = -float.Epsilon;
        Items[a] = i2;
    }

    public Res GetValue()
    {
        Res res = default(Res);

        // Built-in damage/armour
        if (Items.Count == 0)
            return res;

        float totalFill = 0;
        // Remove expired damage
        for (int a = 0; a < Items.Count; a++)
        {
            Item item = Items[a];
            float fill = GetFill(item, totalFill);
            // Pruning needs earlier items to fill 0.999 or more already, so the item would add
            // almost nothing, and it never removes the only remaining item.
            if ((Items.Count > 1) && (totalFill >= 0.999f))
            {
                if (AutoDestroy || item.Remove)
                {
                    Items.RemoveAt(a--);
                    continue;
                }
            }
            totalFill += fill;
        }


        float fillNow = 0.0f;
        for (int a = 0; a < Items.Count; a++)
        {
            Item i = Items[a];

            // If nothing has fill yet, such as one item still in its delay with no ease function,
            // the newest item gets full weight.
            if ((totalFill == 0) && (a == 0))
            {
                res = Append(res, i.Value, 1);
                break;
            }

            float fill = GetFill(i, fillNow);
            if (fill > 0)
            {
                // Example: a newest item at activation 0.5 over one at 1 gives fills 0.5 and
                // 1*(1-0.5) = 0.5, total 1, so each gets weight 0.5.
                res = Append(res, i.Value, fill / totalFill);

                fillNow += fill;
            }

            if (fillNow >= 0.9999f)
                break;
        }

        return res;
    }

    /// <summary>
    /// Returns the percent that would be applied to the next given option.
    /// </summary>
    private float GetFill(Item item, float sumFill)
    {
        // With sumFill 0.75, an item at full activation gets 0.25.
        float fill = item.Activation;
        if (EaseFunction != null)
            fill = EaseFunction(fill);
        fill = fill * (1 - sumFill);
        return fill;
    }

    #endregion Methods
}
