using UnityEngine;

/// <summary>
/// The power-ups a pickup box draws from.
/// </summary>
public class PowerUpList : ScriptableObject
{
    public PowerUp[] powerUps;
}
