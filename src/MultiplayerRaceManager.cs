using Unity.Netcode;
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;

public class MultiplayerRaceManager : NetworkBehaviour
{
    public static MultiplayerRaceManager Instance;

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

    // Called after matchmaking is complete
    [ServerRpc(RequireOwnership = false)]
    public void StartRaceServerRpc(string mapName)
    {
        // Only the server loads the scene and spawns players.
        if (!IsServer) return;

        Debug.Log("[SERVER] Loading race map: " + mapName);

        // Server loads the scene first
        NetworkManager.Singleton.SceneManager.LoadScene(mapName, LoadSceneMode.Single);

        // Wait for the scene to load before spawning players
        StartCoroutine(WaitForSceneLoad(mapName));
    }

    /// <summary>
    /// Checks every frame until the active scene's name matches. If that scene never becomes
    /// active, this coroutine never ends.
    /// </summary>
    private IEnumerator WaitForSceneLoad(string mapName)
    {
        yield return new WaitUntil(() => SceneManager.GetActiveScene().name == mapName); // The map's spawn points exist once it is active

        // Spawn players directly on their predefined spawn points
        MultiplayerSpawnManager.Instance.SpawnPlayers();

        // Clients are told the race started only after the server has spawned the players.
        StartRaceClientRpc();
    }

    // Notify all clients that the race has started
    [ClientRpc]
    private void StartRaceClientRpc()
    {
        LobbyUI.Instance.SetStatusText("Race Started!");
    }
}
