using UnityEngine;

/// <summary>
/// A computer-driven car and the power-up it picked up.
/// </summary>
public class AICar : MonoBehaviour
{
    public PowerUp powerUp;
    public bool hasPowerUp;
}
