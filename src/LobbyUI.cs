using System.Collections;
using UnityEngine;
using TMPro;

/// <summary>
/// Client-side lobby display with its own 15-second countdown that asks the race manager to start
/// the race.
/// </summary>
public class LobbyUI : MonoBehaviour
{
    public static LobbyUI Instance;

    [Header("UI Elements")]
    public TextMeshProUGUI statusText;
    public TextMeshProUGUI countdownText;
    public GameObject backButton; // Back button to return to main menu

    private bool isCountdownRunning = false;
    private float countdownTime = 15f; // Race start delay
    private int totalPlayers = 4; // Max players required to start race
    private int readyPlayers = 0;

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

    private void Start()
    {
        ResetLobbyUI(); // Ensure lobby UI is clean at startup
    }

    /// <summary>
    /// Sets the lobby status text.
    /// </summary>
    public void SetStatusText(string text)
    {
        statusText.text = text;
    }


    /// <summary>
    /// Updates number of players ready, and starts countdown when enough players are ready.
    /// </summary>
    public void UpdatePlayersReady(int readyCount)
    {
        readyPlayers = readyCount;
        // The ready count comes from the caller and is not bounded by totalPlayers.
        statusText.text = $"Players Ready: {readyPlayers}/{totalPlayers}";

        // Start countdown when all players are ready
        if (readyPlayers == totalPlayers && !isCountdownRunning)
        {
            StartCoroutine(StartCountdown());
        }
    }

    /// <summary>
    /// Handles countdown before race starts.
    /// </summary>
    private IEnumerator StartCountdown()
    {
        isCountdownRunning = true;
        countdownText.gameObject.SetActive(true); // Show countdown

        float currentTime = countdownTime;

        while (currentTime > 0)
        {
            countdownText.text = $"<size=40>Race Starting In: {Mathf.CeilToInt(currentTime)}</size>";
            currentTime -= Time.deltaTime;
            yield return null;
        }

        countdownText.text = "<size=50>Go!</size>";
        yield return new WaitForSeconds(1f);

        countdownText.gameObject.SetActive(false); // Hide countdown before race starts
        statusText.text = "<color=green>Race Started!</color>";

        isCountdownRunning = false;

        // Map is always "CityCircuit", regardless of the stored map selection.
        MultiplayerRaceManager.Instance.StartRaceServerRpc("CityCircuit");
    }

    /// <summary>
    /// Resets the lobby when returning from game to menu or when a new session begins.
    /// </summary>
    public void ResetLobbyUI()
    {
        statusText.text = $"Players Ready: 0/{totalPlayers}";
        countdownText.gameObject.SetActive(false);
        readyPlayers = 0;
    }

    /// <summary>
    /// Logs that the player is returning to the main menu.
    /// </summary>
    public void OnBackButtonClicked()
    {
        Debug.Log("Returning to Main Menu...");
    }
}
