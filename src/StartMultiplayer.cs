using UnityEngine;
using Unity.Netcode;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using TMPro;
using UnityEngine.SceneManagement;

public class StartMultiplayer : MonoBehaviour
{
    [SerializeField] private AssetReference multiplayerLevelPrefab; // Assign in Inspector
    private void Start()
    {
        Debug.Log("Starting Multiplayer Mode...");

        // Ensure Host/Server is running
        if ((NetworkManager.Singleton != null && NetworkManager.Singleton.IsClient) || NetworkManager.Singleton.IsServer)
        {
            Debug.Log("Multiplayer session already running.");
        }
        else
        {
            NetworkManager.Singleton.StartHost();
        }
        // Only the server or host spawns the level; clients receive it over the network.
        if (NetworkManager.Singleton.IsServer)
        {
            LoadMultiplayerLevel();
        }
    }

    private void LoadMultiplayerLevel()
    {
        Debug.Log("Loading Multiplayer Level from Addressables...");

        // Load the Multiplayer Level Prefab from Addressables
        AsyncOperationHandle<GameObject> op = multiplayerLevelPrefab.LoadAssetAsync<GameObject>();
        op.Completed += (handle) =>
        {
            if (handle.Status == AsyncOperationStatus.Succeeded)
            {
                GameObject levelInstance = Instantiate(handle.Result);
                // Spawn only succeeds on the server or host, and the prefab must carry a
                // NetworkObject.
                levelInstance.GetComponent<NetworkObject>().Spawn(); // Spawn across network

                Debug.Log("Multiplayer Level Loaded Successfully.");
            }
            else
            {
                Debug.LogError("Failed to Load Multiplayer Level.");
            }
        };
    }
}
