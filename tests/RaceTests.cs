/*
 * Builds a car tagged Player with a collider and an audio source, plus an inactive shield, tagged
 * weapon prefabs and a disabled HUD image tagged "Power Up Sprite". Triggers are delivered by
 * SendMessage to OnTriggerEnter2D, so a test sees a contact without a physics step. Box builds
 * pickup boxes wired the way the scene wires them. Obstacles, speed bumps, alerts and pickups are
 * checked by the tagged objects in the scene, the car's speed and power-up flag, and what stays
 * active after simulated time.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class RaceTests : EngineTest
{
    private readonly PlayerCar car;
    private readonly Image hud;
    private readonly GameObject shield;
    /// <summary>
    /// The list holds one entry named Shield, so whichever entry a box picks is this one; tests
    /// compare its icon and the entry by reference.
    /// </summary>
    private readonly PowerUpList powerUps = new PowerUpList { powerUps = new[] { new PowerUp { powerUpName = "Shield", powerUpIcon = new Sprite() } } };

    public RaceTests()
    {
        // Tagged Player: the obstacle and alert tests expect only this tag, not Enemy, to set off
        // their triggers.
        car = Collider("Player").gameObject.AddComponent<PlayerCar>();
        hud = Widget<Image>("Power Up Image");
        // The HUD is found by this tag and starts disabled until a power-up is picked up.
        hud.gameObject.tag = "Power Up Sprite";
        hud.enabled = false;
        shield = Inactive("Shield");
        car.Set("pickupEffect", car.gameObject.AddComponent<AudioSource>()).Set("shield", shield)
            .Set("rocketPrefab", Tagged("Rocket")).Set("greasePrefab", Tagged("Grease"))
            .Set("electricBallPrefab", Tagged("ElectricBall")).Set("bombPrefab", Tagged("Bomb"));
    }

    /// <summary>
    /// Each prefab's tag equals its name, so its spawned clones can be found with
    /// FindGameObjectWithTag.
    /// </summary>
    private static GameObject Tagged(string tag)
    {
        GameObject prefab = Engine.Prefab(tag);
        prefab.tag = tag;
        return prefab;
    }

    private static Collider2D Collider(string tag) => new GameObject(tag) { tag = tag }.AddComponent<BoxCollider2D>();

    /// <summary>
    /// Calls OnTriggerEnter2D on every script of target with other's collider, so no physics step
    /// is needed.
    /// </summary>
    private static void Trigger(Component target, Component other) => target.gameObject.SendMessage("OnTriggerEnter2D", other.GetComponent<Collider2D>());

    /// <summary>
    /// Wires a box with a ring child and its sprites, using the real HUD unless another image is
    /// given, then runs a frame so the box has woken before use.
    /// </summary>
    private PickupBox Box(Image powerupSprite = null)
    {
        var box = new GameObject("Pickup Box");
        box.AddComponent<AudioSource>();
        box.AddComponent<BoxCollider2D>();
        var ring = new GameObject("Ring");
        ring.transform.SetParent(box.transform);
        var pickup = box.AddComponent<PickupBox>().Set("powerupSprite", (powerupSprite ?? hud).gameObject)
            .Set("boxSprite", box.AddComponent<SpriteRenderer>()).Set("portalSprite", ring.AddComponent<SpriteRenderer>()).Set("ring", ring);
        pickup.powerUpList = powerUps;
        Engine.Frame();
        return pickup;
    }

    [Fact]
    public void MultiplayerButtonLoadsTheMultiplayerScene()
    {
        Widget<StartMPScene>().LoadNextScene();
        Engine.Frame();
        Assert.Equal("Multiplayer", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void ObstaclesSpawnOnALaneOnePerDelay()
    {
        // With three obstacles, one appears on the first frame and one more after each second;
        // their x steps by 5 and their y is one of the two lanes.
        var spawner = Widget<ObstacleSpawner>().Set("obstaclePrefab", Tagged("Obstacle"));
        spawner.topLane = new GameObject("Top Lane").transform;
        spawner.topLane.position = new Vector3(0, 2, 0);
        spawner.bottomLane = new GameObject("Bottom Lane").transform;
        spawner.bottomLane.position = new Vector3(0, -2, 0);
        spawner.numberOfObstacles = 3;
        Engine.Frame();
        Assert.Single(GameObject.FindGameObjectsWithTag("Obstacle"));
        Engine.Run(1);
        Assert.Equal(2, GameObject.FindGameObjectsWithTag("Obstacle").Length);
        Engine.Run(5);
        var obstacles = GameObject.FindGameObjectsWithTag("Obstacle").Select(o => o.transform.position).ToArray();
        Assert.Equal(new float[] { 0, 5, 10 }, obstacles.Select(p => p.x));
        Assert.All(obstacles, p => Assert.Contains(p.y, new float[] { 2, -2 }));
    }

    [Fact]
    public void ObstacleTriggerSpawnsOnceForThePlayer()
    {
        Transform point = new GameObject("Spawn Point").transform;
        point.position = new Vector3(3, 1, 0);
        var trigger = Widget<ObstacleSpawning>().Set("spawnPoint", point);
        trigger.spawnItem = Tagged("Obstacle");
        // An Enemy collider spawns nothing, and a second Player trigger adds no second obstacle.
        Trigger(trigger, Collider("Enemy"));
        Assert.Empty(GameObject.FindGameObjectsWithTag("Obstacle"));
        Trigger(trigger, car);
        Trigger(trigger, car);
        Assert.Equal(point.position, Assert.Single(GameObject.FindGameObjectsWithTag("Obstacle")).transform.position);
    }

    [Fact]
    public void SpeedBumpSlowsThePlayer()
    {
        Trigger(Widget<SpeedBump>(), car);
        // The bump sets the car's speed to 7.
        Assert.Equal(7f, car.CurrentCarSpeed);
    }

    [Fact]
    public void LevelAlertShowsForTwoSeconds()
    {
        GameObject alert = Inactive("Alert");
        var spawn = Widget<LevelAnimationSpawn>().Set("spawnItem", alert);
        var sound = spawn.gameObject.AddComponent<AudioSource>();
        Engine.Frame();
        Trigger(spawn, Collider("Enemy"));
        Assert.False(alert.activeSelf || sound.isPlaying);
        Trigger(spawn, car);
        Assert.True(alert.activeSelf && sound.isPlaying);
        Engine.Run(2);
        Assert.False(alert.activeSelf);
    }

    [Fact]
    public void PickupBoxGivesAPowerUpToACarWithoutOne()
    {
        // second shows that a car already holding a power-up cannot take another, while an AI car
        // without one can.
        PickupBox box = Box(), second = Box();
        Trigger(box, car);
        Assert.True(car.hasPowerUp && hud.enabled && box.GetComponent<AudioSource>().isPlaying && car.GetComponent<AudioSource>().isPlaying);
        Assert.Same(powerUps.powerUps[0].powerUpIcon, hud.sprite);
        // The box becomes the car's child and hides its collider, sprite and ring, so it travels
        // with its holder until used.
        Assert.Same(car.transform, box.transform.parent);
        Assert.False(box.GetComponent<BoxCollider2D>().enabled || box.GetComponent<SpriteRenderer>().enabled || box.transform.GetChild(0).gameObject.activeSelf);

        Trigger(second, car);
        Assert.Null(second.transform.parent);
        var enemy = Collider("Enemy").gameObject.AddComponent<AICar>();
        Trigger(second, enemy);
        Assert.True(enemy.hasPowerUp);
        Assert.Same(powerUps.powerUps[0], enemy.powerUp);
        Assert.Same(enemy.transform, second.transform.parent);
    }

    [Fact]
    public void EachPowerUpTakesEffectOnThePlayer()
    {
        // Each power-up is applied by a fresh box. Rocket Weapon clears hasPowerUp at once and its
        // projectile is still present after 3 s. Every other power-up keeps hasPowerUp true until
        // its effect ends within 3 s.
        foreach (string name in new[] { "Nitro Boost", "Rocket Weapon", "Shield", "Grease", "ElectricBall", "Bomb" })
        {
            PickupBox box = Box();
            box.powerUp = new PowerUp { powerUpName = name };
            car.hasPowerUp = hud.enabled = true;
            box.UsePowerUp();
            // box == null uses Unity's overloaded equality, which is true once the box is
            // destroyed.
            Assert.True(box == null && !hud.enabled);
            Assert.Equal(name != "Rocket Weapon", car.hasPowerUp);
            Assert.True(Effect(name), name);
            Engine.Run(3);
            Assert.False(car.hasPowerUp);
            Assert.Equal(name == "Rocket Weapon", Effect(name));
        }
    }

    /// <summary>
    /// Maps each name to its visible sign: speed 15 for Nitro Boost, the active shield, or an
    /// object carrying the weapon's tag.
    /// </summary>
    private bool Effect(string name) => name switch
    {
        "Nitro Boost" => car.CurrentCarSpeed == 15,
        "Rocket Weapon" => GameObject.FindGameObjectWithTag("Rocket") != null,
        "Shield" => shield.activeSelf,
        _ => GameObject.FindGameObjectWithTag(name) != null
    };

    [Fact]
    public void PickupBoxFindsTheHudImageAndRemovesItselfLater()
    {
        // A box given a decoy image still hides the tagged HUD and leaves the decoy untouched.
        var decoy = Widget<Image>();
        PickupBox box = Box(decoy), other = Box();
        box.powerUp = powerUps.powerUps[0];
        hud.enabled = true;
        // After 8.1 s the box still exists and can be used.
        Engine.Run(8.1f);
        box.UsePowerUp();
        Assert.True(decoy.enabled && !hud.enabled);

        // DisablePickup removes the box between 6.8 and 7.1 s later.
        other.DisablePickup();
        Engine.Run(6.8f);
        Assert.False(other == null);
        Engine.Run(0.3f);
        Assert.True(other == null);
    }
}
