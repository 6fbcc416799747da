using System.Collections;
using System.Collections.Generic;
using TMPro;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Server-driven lobby that counts joined players and starts the race countdown when the lobby is
/// full.
/// </summary>
public class LobbySystem : NetworkBehaviour
{
    public static LobbySystem Instance;

    [Header("Lobby Settings")]
    public int maxPlayers = 4; // Max players allowed

    [Header("UI References")]
    public TextMeshProUGUI playersReadyText;
    public TextMeshProUGUI countdownText;
    public GameObject backButton;

    public float countdownDuration = 10f; // Countdown length
    private bool isCountdownRunning = false;
    private float countdownTimer = 0f;

    private List<ulong> activePlayers = new List<ulong>();
    private bool isLobbyActive = false; // Lobby becomes active only when opened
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
        ResetLobbyUI(); // Initialize UI without players
    }
    /// <summary>
    /// Safely check if the NetworkManager is running on the server.
    /// </summary>
    private bool IsServer => NetworkManager.Singleton.IsServer;

    /// <summary>
    /// Called when a player joins the lobby. Updates UI dynamically.
    /// </summary>
    public void PlayerJoined(ulong playerId)
    {
        // Joins are ignored until ActivateLobby is called, so players who join earlier are never
        // counted.
        if (!isLobbyActive || !IsServer)
            return; // Prevent execution before lobby is properly activated
        if (!activePlayers.Contains(playerId))
        {
            activePlayers.Add(playerId);
            UpdateLobbyUI();

            // Start countdown only when lobby is full
            if (activePlayers.Count == maxPlayers && !isCountdownRunning)
            {
                StartCoroutine(StartCountdown());
            }
        }
    }

    public void ActivateLobby()
    {
        isLobbyActive = true; // Now it starts to track players
        Debug.Log("Lobby Activated");
    }

    public void DeactivateLobby()
    {
        isLobbyActive = false;
        Debug.Log("Lobby Deactivated");
    }

    /// <summary>
    /// Called when a player leaves the lobby. Updates UI and countdown accordingly.
    /// </summary>
    public void PlayerLeft(ulong playerId)
    {
        if (!IsServer)
            return; // Ensure only the server updates the lobby UI

        // Unknown IDs are ignored, so repeated leave calls are harmless.
        if (activePlayers.Contains(playerId))
        {
            activePlayers.Remove(playerId);
            UpdateLobbyUI();

            // Stop countdown if a player leaves before race starts
            if (isCountdownRunning && activePlayers.Count < maxPlayers)
            {
                StopCountdown();
            }
        }
    }

    /// <summary>
    /// Updates the player count display.
    /// </summary>
    private void UpdateLobbyUI()
    {
        playersReadyText.text = $"Players Ready {activePlayers.Count}/{maxPlayers}";
    }

    /// <summary>
    /// Resets lobby UI when player leaves or returns to main menu.
    /// </summary>
    private void ResetLobbyUI()
    {
        playersReadyText.text = $"Players Ready 0/{maxPlayers}";
        countdownText.gameObject.SetActive(false);
    }

    /// <summary>
    /// Handles countdown before race starts.
    /// </summary>
    private IEnumerator StartCountdown()
    {
        isCountdownRunning = true;
        countdownTimer = countdownDuration;
        countdownText.gameObject.SetActive(true);

        // Counts down per frame; CeilToInt shows 10 for 9.3 seconds left and 1 for the last
        // second.
        while (countdownTimer > 0)
        {
            countdownText.text = $"Race Starting In: {Mathf.CeilToInt(countdownTimer)}";
            countdownTimer -= Time.deltaTime;
            yield return null;
        }

        countdownText.text = "Go!";
        yield return new WaitForSeconds(1f);
        StartRace();
    }

    /// <summary>
    /// Stops the countdown if a player leaves before the race starts.
    /// </summary>
    private void StopCountdown()
    {
        // Stops every coroutine on this behaviour, not only the countdown.
        StopAllCoroutines();
        isCountdownRunning = false;
        countdownText.gameObject.SetActive(false);
    }

    /// <summary>
    /// Starts the race by loading the race scene.
    /// </summary>
    private void StartRace()
    {
        Debug.Log("[SERVER] Starting Race...");
        NetworkManager.Singleton.SceneManager.LoadScene("RaceScene", LoadSceneMode.Single);
    }

    /// <summary>
    /// Logs that the back button was clicked.
    /// </summary>
    public void OnBackButtonClicked()
    {
        Debug.Log("Back to Main Menu clicked!");
    }
}
