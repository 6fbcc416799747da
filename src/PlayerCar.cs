using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// The player's car: its current speed, whether it holds a power-up, and each power-up's effect.
/// A lasting effect clears hasPowerUp when it ends.
/// </summary>
public class PlayerCar : MonoBehaviour
{
    public float CurrentCarSpeed = 10f;
    public bool hasPowerUp;

    [SerializeField] private AudioSource pickupEffect;
    [SerializeField] private GameObject shield;
    [SerializeField] private GameObject rocketPrefab, greasePrefab, electricBallPrefab, bombPrefab;
    [SerializeField] private float boostSpeed = 5f;
    [SerializeField] private float powerUpDuration = 3f;
    [SerializeField] private Vector3 rocketOffset = new Vector3(2, 0, 0);
    [SerializeField] private Vector3 dropOffset = new Vector3(-2, 0, 0);

    public void PlayPowerPickupEffect()
    {
        pickupEffect.Play();
    }

    public void CarBoost()
    {
        CurrentCarSpeed += boostSpeed;
        StartCoroutine(EndPowerUp(() => CurrentCarSpeed -= boostSpeed));
    }

    public void ShootRocket()
    {
        Instantiate(rocketPrefab, transform.position + rocketOffset, Quaternion.identity);
    }

    public void ActivateShield()
    {
        shield.SetActive(true);
        StartCoroutine(EndPowerUp(() => shield.SetActive(false)));
    }

    public void SpillGrease()
    {
        DropBehind(greasePrefab);
    }

    public void DropElectricBall()
    {
        DropBehind(electricBallPrefab);
    }

    public void DropBomb()
    {
        DropBehind(bombPrefab);
    }

    private void DropBehind(GameObject prefab)
    {
        GameObject item = Instantiate(prefab, transform.position + dropOffset, Quaternion.identity);
        StartCoroutine(EndPowerUp(() => Destroy(item)));
    }

    private IEnumerator EndPowerUp(Action end)
    {
        yield return new WaitForSeconds(powerUpDuration);
        end();
        hasPowerUp = false;
    }
}
