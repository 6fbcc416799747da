/*
 * Server-side matchmaking that groups clients into four-player races. Clients call server RPCs to
 * join the queue or mark themselves ready. The server keeps queued IDs in a list and ready flags
 * in a dictionary, and adds each new entrant to the lobby. When four players are queued, the
 * server takes them, clears readiness and the lobby, picks a random map and asks the race manager
 * to start it. Ready counts are broadcast to every client's lobby UI.
 */
using System.Collections.Generic;
using Unity.Netcode;
using UnityEngine;

public class MatchMakingManager : NetworkBehaviour
{
    /// <summary>
    /// Awake keeps the first instance; any later one destroys its own GameObject.
    /// </summary>
    public static MatchMakingManager Instance;
    private List<ulong> matchmakingQueue = new List<ulong>();
    private Dictionary<ulong, bool> playerReadyStatus = new Dictionary<ulong, bool>();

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

    // Called by the client to request joining the queue
    [ServerRpc(RequireOwnership = false)]
    public void QueuePlayerServerRpc(ServerRpcParams serverRpcParams = default)
    {
        // The sender is taken from the RPC metadata, not from a parameter, so the caller is
        // identified even though ownership is not required.
        ulong playerId = serverRpcParams.Receive.SenderClientId;
        // Duplicate join requests are ignored entirely.
        if (!matchmakingQueue.Contains(playerId))
        {
            matchmakingQueue.Add(playerId);
            LobbyManager.Instance.AddPlayerToLobby(playerId);
            Debug.Log($"[SERVER] Player {playerId} added to queue.");

            // Start match when enough players are in queue
            if (matchmakingQueue.Count >= 4)
            {
                StartMatch();
            }
            else
            {
                UpdatePlayerReadyCountClientRpc(playerReadyStatus.Count);
            }
        }
    }

    // Mark player as ready
    [ServerRpc(RequireOwnership = false)]
    public void SetPlayerReadyServerRpc(ServerRpcParams serverRpcParams = default)
    {
        ulong playerId = serverRpcParams.Receive.SenderClientId;
        if (!playerReadyStatus.ContainsKey(playerId))
        {
            // Only a player's first ready call is counted. Every stored value is true, so Count
            // equals the number of ready players.
            playerReadyStatus[playerId] = true;
            UpdatePlayerReadyCountClientRpc(playerReadyStatus.Count);
        }
    }

    private void StartMatch()
    {
        // Takes the four oldest queue entries in join order.
        List<ulong> matchPlayers = matchmakingQueue.GetRange(0, 4);
        matchmakingQueue.RemoveRange(0, 4);
        playerReadyStatus.Clear();

        string randomMap = GetRandomMap(); // Select a random map
        LobbyManager.Instance.ClearLobby();

        MultiplayerRaceManager.Instance.StartRaceServerRpc(randomMap);
    }

    private string GetRandomMap()
    {
        string[] maps = { "CityCircuit", "DesertDash", "JungleRush" };
        // The integer overload excludes the maximum, so the result is index 0, 1 or 2.
        return maps[UnityEngine.Random.Range(0, maps.Length)];
    }

    [ClientRpc]
    private void UpdatePlayerReadyCountClientRpc(int playerNum)
    {
        LobbyUI.Instance.UpdatePlayersReady(playerNum);
    }
}
