/*
 * Shows one owned car's stats on the garage screen. OnEnable subscribes RefreshCanvas to the data
 * manager's refresh event and, once a SpawnManager is found, rebuilds the car list. Start requests
 * fresh player and car data and waits for CarDataLoaded before rebuilding again. Each rebuild
 * clears CurrentCarList, copies SpawnManager's cars into it and draws the car at selectedCarNum.
 * An empty list draws dashes and empty bars instead.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class MultiplayerGarage : MonoBehaviour
{
    [SerializeField] private Car car;
    [SerializeField] private Car[] OwnedCars;
    [SerializeField] private CarClass carClass;
    [SerializeField] private List<Car> CurrentCarList = new List<Car>();

    [Header("Garage Related")]
    private int selectedCarNum;
    private int SelectedClassOption;
    private CarStats carstat;

    [Header("Garage UI")]
    [SerializeField] private Image G_CarImage;
    [SerializeField] private Image G_topSpeed, G_acceleration, G_handeling, G_durability;
    [SerializeField] private TextMeshProUGUI t_Speed, t_Acceleration, t_Durability, t_Handeling;
    private SpawnManager spawnManager; // Set dynamically


    /// <summary>
    /// Upper bounds for the stat bars: a stat equal to its bound fills the bar, e.g. a topSpeed of
    /// 28.13 gives fillAmount 1.
    /// </summary>
    private readonly float maxSpeed = 28.13f, maxAcceleration = 5f, maxDurability = 90f, maxHandeling = 50f;
    private bool initial = false;

    private void OnEnable()
    {
        GameDataManager.instance.OnRefreshUi += RefreshCanvas;
        spawnManager = SpawnManager.Instance;
        if (spawnManager == null)
        {
            spawnManager = FindAnyObjectByType<SpawnManager>();

            if (spawnManager == null)
            {
                // Without a SpawnManager, Init is skipped because it reads the cars from it; the
                // event subscription above stays in place.
                return;
            }
        }
        Init(true);
    }

    void Start()
    {
        // Start coroutine to wait until car data is loaded before initializing
        StartCoroutine(InitializeGarage());

    }
    IEnumerator InitializeGarage()
    {
        // Optional: refresh game data first
        GameDataManager.instance.PlayerDataUpdate();
        GameDataManager.instance.GetToken();
        GameDataManager.instance.CarAsNFTGarage();

        // Wait until CarDataLoaded is true
        yield return new WaitUntil(() => GameDataManager.instance.CarDataLoaded);

        // Looked up again because OnEnable can return early before any SpawnManager exists.
        if (spawnManager == null) spawnManager = FindAnyObjectByType<SpawnManager>();
        Init(true);
        GarageStatsUpdate(selectedCarNum);
    }


    void Init(bool Initial)
    {
        initial = Initial;

        // Cleared first so a repeated Init, from OnEnable and again after the data loads, does not
        // append the same cars twice.
        CurrentCarList.Clear();
        OwnedCars = spawnManager.GetPlayerCars();

        UpdateCarList();
        RefreshCanvas();
    }

    void RefreshCanvas()
    {

        UpdateCarInfo();
    }

    private void UpdateCarList()
    {
        // An empty array leaves CurrentCarList empty, which UpdateCarInfo then draws as zeroed
        // stats.
        if (OwnedCars.Length != 0)
        {
            FillCurrentCarList();
        }
    }

    private void FillCurrentCarList()
    {
        foreach (Car car in OwnedCars)
        {
            CurrentCarList.Add(car);
        }
        UpdateCarInfo();
    }

    private void UpdateCarInfo()
    {
        if (CurrentCarList.Count > 0)
        {
            G_CarImage.color = Color.white;
            GarageStatsUpdate(selectedCarNum);
        }
        else
        {
            CarStatsAtZero();
            G_CarImage.color = Color.black;
            Debug.Log("Nothing To Show");
        }
    }

    private void CarStatsAtZero()
    {
        t_Speed.text = "--";
        t_Durability.text = "--";
        t_Handeling.text = "--";
        t_Acceleration.text = "--";
        G_topSpeed.fillAmount = 0f;
        G_acceleration.fillAmount = 0f;
        G_handeling.fillAmount = 0f;
        G_durability.fillAmount = 0f;
    }

    /// <summary>
    /// Reduces to Current / Max, the fraction used as fillAmount; e.g. durability 45 against 90
    /// gives 0.5.
    /// </summary>
    private float DisplayStats(float Max, float Current)
    {
        return (((Current * 100) / Max) * 0.01f);
    }

    private void GarageStatsUpdate(int i)
    {
        if (CurrentCarList.Count < 1)
        {
            Debug.Log("No cars in CurrentCarList.");
            return;
        }

        // Afterwards only the car at index i has SelectedCar set to true.
        foreach (Car car in CurrentCarList)
        {
            car.SelectedCar = false; // Deselect all cars
        }

        CurrentCarList[i].SelectedCar = true;
        car = CurrentCarList[i];
        // The stats come from the car's level table entry at its current CarLevel.
        var currentLevelStats = car.carstatsHolder.level[car.CarLevel];
        G_CarImage.sprite = car.carIcon;

        G_topSpeed.fillAmount = DisplayStats(maxSpeed, currentLevelStats.topSpeed);
        G_acceleration.fillAmount = DisplayStats(maxAcceleration, currentLevelStats.accleration);
        G_handeling.fillAmount = DisplayStats(maxHandeling, currentLevelStats.handling);
        G_durability.fillAmount = DisplayStats(maxDurability, currentLevelStats.maxHealth);

        // Top speed is shown multiplied by 7.2 and rounded, e.g. 28.13 becomes 202.536, shown as
        // 203.
        int speed = Mathf.RoundToInt(currentLevelStats.topSpeed * 7.2f);
        t_Speed.text = speed.ToString();

        t_Durability.text = currentLevelStats.maxHealth.ToString();
        t_Handeling.text = currentLevelStats.handling.ToString();

        // Acceleration uses a factor of 7.2 × 2 = 14.4, e.g. 5 becomes 72.
        int accelerationSpeed = Mathf.RoundToInt(currentLevelStats.accleration * 7.2f * 2);
        t_Acceleration.text = accelerationSpeed.ToString();

    }

    private void OnDisable()
    {
        // Pairs with the subscription in OnEnable, so the refresh event stops calling into this
        // disabled garage.
        GameDataManager.instance.OnRefreshUi -= RefreshCanvas;
    }

    private void Update()
    {
    }
}
