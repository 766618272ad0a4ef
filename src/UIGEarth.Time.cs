using System;
using System.Text;

public partial class UIGEarth
{
    #region Static Methods

    /// <summary>
    /// Decides whether unit index prints. Always prints even at 0, Optional only when at least one
    /// whole unit is left, OptionalPlus also once a larger unit has printed, Never not at all. A
    /// printed unit is taken off left; a unit that does not print leaves its amount to the smaller
    /// ones. first keeps the index of the first printed unit.
    /// </summary>
    private static bool ShouldShow(TimeFormat.ItemVis vis, ref TimeSpan left, long unitTicks, int index, ref int first)
    {
        long amount = left.Ticks / unitTicks;

        bool show;
        switch (vis)
        {
            case TimeFormat.ItemVis.Always: show = true; break;
            case TimeFormat.ItemVis.OptionalPlus: show = amount > 0 || first >= 0; break;
            case TimeFormat.ItemVis.Optional: show = amount > 0; break;
            default: show = false; break;
        }

        if (show)
        {
            left = new TimeSpan(left.Ticks - amount * unitTicks);
            if (first < 0)
                first = index;
        }
        return show;
    }

    /// <summary>
    /// Appends the whole units of time and takes them off it. The first item prints plain digits,
    /// later ones the unit's DigitFmt, after the separator: 1 h 2 min 5 s in the tiny format with
    /// two items gives "1h 02m".
    /// </summary>
    private static void StringifyTime_Item(StringBuilder b, ref TimeSpan time, long unitTicks, TimeFormat format, int index)
    {
        long amount = time.Ticks / unitTicks;
        time = new TimeSpan(time.Ticks - amount * unitTicks);

        TimeFormat.StringFormat sf = TimeFormat.StringFormats[index];
        bool isFirst = b.Length == 0;
        if (!isFirst)
            b.Append(format.Separator);

        b.Append(amount.ToString(isFirst ? "0" : sf.DigitFmt));
        switch (format.LabelFormat)
        {
            case TimeFormat.LabelFormats.Tiny: b.Append(sf.Tiny); break;
            case TimeFormat.LabelFormats.Small: b.Append(sf.Short); break;
            default: b.Append(sf.Normal); break;
        }
    }

    #endregion
}
