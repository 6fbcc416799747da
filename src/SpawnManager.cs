using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Knows every car asset and hands out the ones the player owns.
/// </summary>
public class SpawnManager : MonoBehaviour
{
    public static SpawnManager Instance;

    [SerializeField]
    private Car[] allCars;

    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// The car assets named in the car data GameDataManager loaded, each set to its owned level.
    /// </summary>
    public Car[] GetPlayerCars()
    {
        List<Car> ownedCars = new List<Car>();
        foreach (GameDataManager.CarData carData in GameDataManager.instance.PlayerCars)
        {
            Car car = System.Array.Find(allCars, c => c.name == carData.name);
            if (car != null)
            {
                car.CarLevel = carData.level;
                ownedCars.Add(car);
            }
        }
        return ownedCars.ToArray();
    }
}
