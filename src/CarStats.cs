using System;

/// <summary>
/// A car's stats at one level.
/// </summary>
[Serializable]
public class CarStats
{
    public float topSpeed;
    public float accleration;
    public float handling;
    public float maxHealth;
}
