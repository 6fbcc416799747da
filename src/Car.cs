using UnityEngine;

/// <summary>
/// A car asset: its icon, its stats per level and the level the player owns it at.
/// </summary>
public class Car : ScriptableObject
{
    public bool SelectedCar;
    public CarStatsHolder carstatsHolder;
    public int CarLevel;
    public Sprite carIcon;
}
