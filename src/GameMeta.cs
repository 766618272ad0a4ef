/*
 * Save summary read without loading a whole game: currencies, per-stage data, timing and format
 * version.
 */
using System;

public struct GameMeta
{
    public string ChannelId;
    public string DeviceName;
    public double Biomass, Coins;
    public StageMeta[] StageMetas;
    public DateTime UpdateTime;
    public TimeSpan PlayTime;
    public int SerialVersion;
    public bool IsCorrupt;

    /// <summary>
    /// True when the save was written with a newer format version than this build knows.
    /// </summary>
    public bool Incompatible => SerialVersion > Persistence.SerialVersion;

    public override string ToString()
    {
        return "Bio: " + UIGEarth.StringifyCost(Biomass, true) + " Coins: " + UIGEarth.StringifyCost(Coins, true);
    }
}
