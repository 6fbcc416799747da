/*
 * Keeps one instance per process that, on the server only, records player IDs added to the lobby
 * without duplicates; on clients the component removes itself in Start.
 */
using System.Collections.Generic;
using Unity.Netcode;
using UnityEngine;

public class LobbyManager : NetworkBehaviour
{
    public static LobbyManager Instance;
    private List<ulong> activePlayers = new List<ulong>(); // Tracks connected players

    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            // A second instance destroys its whole GameObject, not just this component, so the
            // instance registered first stays.
            Destroy(gameObject);
        }
    }

    private void Start()
    {
        if (!NetworkManager.Singleton.IsServer)
        {
            Destroy(this); // Only the host should manage the lobby
        }
    }

    public void AddPlayerToLobby(ulong playerId)
    {
        if (!activePlayers.Contains(playerId))
        {
            activePlayers.Add(playerId);
            Debug.Log($"[SERVER] Player {playerId} added to active lobby.");

        }

    }
    /// <summary>
    /// Returns the live list, not a copy, so a caller that adds or removes entries changes the
    /// lobby's own state.
    /// </summary>
    public List<ulong> GetActivePlayers()
    {
        return activePlayers;
    }

    public void ClearLobby()
    {
        activePlayers.Clear();
    }
}
