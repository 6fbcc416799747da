/*
 * Spawns the network player prefab for each client at the next entry in spawnPoints. On the
 * server, the component subscribes to the client-connected callback while it is network-spawned,
 * so each joining client is spawned as it connects. SpawnPlayers resets the counter and spawns
 * every connected client. The shared playerIndex advances one point per successful spawn.
 */
using Unity.Netcode;
using UnityEngine;

public class MultiplayerSpawnManager : NetworkBehaviour
{
    public static MultiplayerSpawnManager Instance;

    public Transform[] spawnPoints; // Drag & drop spawn points in Unity Inspector
    private int playerIndex = 0;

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

    public override void OnNetworkSpawn()
    {
        if (IsServer)
        {
            NetworkManager.Singleton.OnClientConnectedCallback += SpawnPlayer;
        }
    }

    public override void OnNetworkDespawn()
    {
        NetworkManager.Singleton.OnClientConnectedCallback -= SpawnPlayer;
    }

    /// <summary>
    /// Once the index reaches the array length, further clients are logged and left unspawned. With
    /// four points, the fifth client is rejected.
    /// </summary>
    private void SpawnPlayer(ulong clientId)
    {
        if (playerIndex >= spawnPoints.Length)
        {
            Debug.LogError("Not enough spawn points for all players!");
            return;
        }

        Transform spawnPoint = spawnPoints[playerIndex];

        GameObject playerObject = Instantiate(NetworkManager.Singleton.NetworkConfig.PlayerPrefab, spawnPoint.position, spawnPoint.rotation);
        NetworkObject networkObject = playerObject.GetComponent<NetworkObject>();
        // Registers the instance as the given client's player object and gives that client
        // ownership.
        networkObject.SpawnAsPlayerObject(clientId);

        playerIndex++;
    }

    public void SpawnPlayers()
    {
        // The reset makes this pass start at point 0, whatever the connection callbacks used
        // before.
        playerIndex = 0; // Reset index before spawning players

        foreach (var client in NetworkManager.Singleton.ConnectedClients)
        {
            SpawnPlayer(client.Key); // Spawn each player at their assigned spawn point
        }
    }
}
