using System;

/// <summary>
/// A car's stats, one entry per level.
/// </summary>
[Serializable]
public class CarStatsHolder
{
    public CarStats[] level;
}
