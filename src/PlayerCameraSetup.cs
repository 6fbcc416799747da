/*
 * Runs only for the locally owned network object. It reads the saved map choice, picks the
 * matching Addressables camera prefab and instantiates it asynchronously. When loading finishes,
 * the camera and its audio listener are enabled and the camera is parented to this object at a
 * fixed offset.
 */
using Unity.Netcode;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

public class PlayerCameraSetup : NetworkBehaviour
{
    public AssetReferenceGameObject cityCameraPrefab;
    public AssetReferenceGameObject desertCameraPrefab;

    private GameObject spawnedCamera;
    private string selectedMap;

    public override void OnNetworkSpawn()
    {
        if (IsOwner)
        {
            selectedMap = GetCurrentMap();
            LoadCameraForMap(selectedMap);
        }
    }

    private string GetCurrentMap()
    {
        // Falls back to "City" when no SelectedMap value was ever saved.
        return PlayerPrefs.GetString("SelectedMap", "City"); // Default to City Map
    }

    private void LoadCameraForMap(string mapName)
    {
        AssetReferenceGameObject selectedPrefab = null;

        switch (mapName)
        {
            case "City":
                selectedPrefab = cityCameraPrefab;
                break;
            case "Desert":
                selectedPrefab = desertCameraPrefab;
                break;
            // Any other stored value, e.g. "Snow", logs an error and uses the city prefab.
            default:
                Debug.LogError("Invalid map name! Loading default City Camera.");
                selectedPrefab = cityCameraPrefab;
                break;
        }

        if (selectedPrefab != null)
        {
            // With a null parent the instance starts at the scene root and is reparented only in
            // OnCameraLoaded.
            Addressables.InstantiateAsync(selectedPrefab, null).Completed += OnCameraLoaded;
        }
    }

    private void OnCameraLoaded(AsyncOperationHandle<GameObject> handle)
    {
        if (handle.Status == AsyncOperationStatus.Succeeded)
        {
            spawnedCamera = handle.Result;
            spawnedCamera.GetComponent<Camera>().enabled = true;
            spawnedCamera.GetComponent<AudioListener>().enabled = true;
            spawnedCamera.transform.SetParent(transform);
            // Places the camera 5 units above and 10 units behind this object's origin, in its
            // local space.
            spawnedCamera.transform.localPosition = new Vector3(0, 5, -10);
        }
        else
        {
            Debug.LogError("Failed to load the map-specific camera!");
        }
    }
}
