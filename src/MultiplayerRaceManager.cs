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
        if (!IsServer) return;

        Debug.Log("[SERVER] Loading race map: " + mapName);

        // Server loads the scene first
        NetworkManager.Singleton.SceneManager.LoadScene(mapName, LoadSceneMode.Single);

        // Wait briefly to ensure scene loads before spawning players
        StartCoroutine(WaitForSceneLoad());
    }

    private IEnumerator WaitForSceneLoad()
    {
        yield return new WaitForSeconds(2f); // Small delay to let the scene load before spawning

        // Spawn players directly on their predefined spawn points
        MultiplayerSpawnManager.Instance.SpawnPlayers();

        StartRaceClientRpc();
    }

    // Notify all clients that the race has started
    [ClientRpc]
    private void StartRaceClientRpc()
    {
        LobbyUI.Instance.SetStatusText("Race Started!");
    }
}
