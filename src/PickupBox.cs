/*
 * Item box on the track that grants a random power-up. When a player car without a power-up, or an
 * AI car, enters the trigger, the box picks a random entry from the power-up list. It then parents
 * itself to that car and turns off its collider and visuals, so it rides along as the holder of
 * the power-up. For the player, the icon is shown on a UI image found by tag eight seconds after
 * Start. UsePowerUp later dispatches on the power-up's name to the player car's ability, hides the
 * icon and destroys the box.
 */
using System.Collections;
using UnityEngine;

public class PickupBox : MonoBehaviour
{
    // Reference to the scriptable object storing power-ups
    public PowerUpList powerUpList;
    private GameObject playerCar;

    private const string PlayerCarTag = "Player";
    private const string EnemyTag = "Enemy";
    private AudioSource audioSource;

    [HideInInspector]
    public PowerUp powerUp; // Stores the assigned power-up
    /// <summary>
    /// Replaced eight seconds after Start by the object tagged "Power Up Sprite"; before then the
    /// inspector-assigned object is used.
    /// </summary>
    [SerializeField] private GameObject powerupSprite;
    [SerializeField] private SpriteRenderer boxSprite;
    [SerializeField] private SpriteRenderer portalSprite;
    [SerializeField] private GameObject ring;

    private const float Delay = 8f;
    private const float DestroyDelay = 7f;

    private void Start()
    {
        audioSource = GetComponent<AudioSource>();
        StartCoroutine(FindPowerUpSpriteAfterDelay());
    }

    private void OnTriggerEnter2D(Collider2D other)
    {
        if (other.CompareTag(PlayerCarTag))
        {
            HandlePlayerCollision(other);
        }
        else if (other.CompareTag(EnemyTag))
        {
            HandleEnemyCollision(other);
        }
    }

    private void HandlePlayerCollision(Collider2D other)
    {
        PlayerCar player = other.GetComponent<PlayerCar>();
        // A player car that already holds a power-up passes through, and the box stays
        // collectible.
        if (player == null || player.hasPowerUp) return;

        AssignRandomPowerUp();
        powerupSprite.GetComponent<UnityEngine.UI.Image>().enabled=true;
        powerupSprite.GetComponent<UnityEngine.UI.Image>().sprite = powerUp.powerUpIcon;
        // Reparenting keeps the box alive as a child of the car, and disabling the collider stops
        // it from being collected a second time.
        AttachToCar(other.transform);
        audioSource.Play();

        player.hasPowerUp = true;
        DisableVisuals();
        player.PlayPowerPickupEffect();
    }

    private void HandleEnemyCollision(Collider2D other)
    {
        AICar enemy = other.GetComponent<AICar>();
        if (enemy == null) return;

        AssignRandomPowerUp();
        AttachToCar(other.transform);
        enemy.powerUp = powerUp;
        enemy.hasPowerUp = true;
        DisableVisuals();

    }

    private void AssignRandomPowerUp()
    {
        // The integer overload excludes the maximum, so a list of 6 yields indexes 0 to 5. The
        // list needs at least one entry for index 0 to exist.
        int index = Random.Range(0, powerUpList.powerUps.Length);
        powerUp = powerUpList.powerUps[index];
    }

    private void AttachToCar(Transform carTransform)
    {
        transform.SetParent(carTransform);
        GetComponent<BoxCollider2D>().enabled = false;
    }

    private void DisableVisuals()
    {
        boxSprite.enabled = false;
        ring.SetActive(false);
        portalSprite.enabled = false;
    }

    private IEnumerator FindPowerUpSpriteAfterDelay()
    {
        yield return new WaitForSeconds(Delay);
        powerupSprite = GameObject.FindGameObjectWithTag("Power Up Sprite");
    }

    private IEnumerator DestroyPickup()
    {
        yield return new WaitForSeconds(DestroyDelay);
        Destroy(gameObject);
    }

    /// <summary>
    /// Destroys the box DestroyDelay (7) seconds after this call.
    /// </summary>
    public void DisablePickup()
    {
        StartCoroutine(DestroyPickup());
    }

    // Method to activate the power-up
    public void UsePowerUp()
    {
        if (powerUp == null) return;

        // Looks up the first Player-tagged object in the scene, not the car this box is parented
        // to.
        playerCar = GameObject.FindGameObjectWithTag(PlayerCarTag);
        if (playerCar == null) return;

        PlayerCar playerCarScript = playerCar.GetComponent<PlayerCar>();
        if (playerCarScript == null) return;

        // Names must match exactly. An unmatched name triggers no ability, but the icon is still
        // hidden and the box destroyed.
        switch (powerUp.powerUpName)
        {
            case "Nitro Boost":
                playerCarScript.CarBoost();
                break;
            case "Rocket Weapon":
                playerCarScript.ShootRocket();
                // Only this case clears hasPowerUp here.
                playerCarScript.hasPowerUp = false;
                break;
            case "Shield":
                playerCarScript.ActivateShield();
                break;
            case "Grease":
                playerCarScript.SpillGrease();
                break;
            case "ElectricBall":
                playerCarScript.DropElectricBall();
                break;
            case "Bomb":
                playerCarScript.DropBomb();
                break;
        }

        DisablePowerUpSpriteAndDestroy();
    }

    private void DisablePowerUpSpriteAndDestroy()
    {
         powerupSprite.GetComponent<UnityEngine.UI.Image>().enabled =false;
        Destroy(gameObject);
    }

}
