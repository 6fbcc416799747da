using System;
using UnityEngine;

/// <summary>
/// A power-up a pickup box can hand out.
/// </summary>
[Serializable]
public class PowerUp
{
    public string powerUpName;
    public Sprite powerUpIcon;
}
