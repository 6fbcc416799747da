// Stand-in for Unity Netcode for GameObjects (Unity.Netcode), run as a host in one process: the server
// and local client 0 at once. ServerRpc and ClientRpc methods run where they are called (a remote
// client's ServerRpc is called with its ServerRpcParams); the host's side can connect remote clients,
// which join ConnectedClients and raise OnClientConnectedCallback.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Unity.Netcode
{
    public class NetworkManager : MonoBehaviour
    {
        public static NetworkManager Singleton { get; internal set; }

        public NetworkConfig NetworkConfig = new NetworkConfig();
        public NetworkSceneManager SceneManager { get; } = new NetworkSceneManager();
        public Dictionary<ulong, NetworkClient> ConnectedClients { get; } = new Dictionary<ulong, NetworkClient>();
        public event Action<ulong> OnClientConnectedCallback;
        public bool IsServer { get; private set; }
        public bool IsClient { get; private set; }
        public ulong LocalClientId => 0;
        private ulong nextClientId;

        private void Awake()
        {
            Singleton = this;
        }

        public bool StartHost()
        {
            IsServer = IsClient = true;
            ConnectClient();
            return true;
        }

        /// <summary>A client only, as on a player's machine: it is not the server.</summary>
        public bool StartClient()
        {
            IsClient = true;
            return true;
        }

        /// <summary>Host's side: a client connects; the first is the host's own, 0.</summary>
        public ulong ConnectClient()
        {
            ulong clientId = nextClientId++;
            ConnectedClients[clientId] = new NetworkClient { ClientId = clientId };
            OnClientConnectedCallback?.Invoke(clientId);
            return clientId;
        }
    }

    public class NetworkConfig
    {
        public GameObject PlayerPrefab;
    }

    public class NetworkClient
    {
        public ulong ClientId;
        public NetworkObject PlayerObject;
    }

    public class NetworkSceneManager
    {
        public void LoadScene(string sceneName, LoadSceneMode loadSceneMode) => UnityEngine.SceneManagement.SceneManager.LoadScene(sceneName, loadSceneMode);
    }

    public class NetworkObject : MonoBehaviour
    {
        public ulong OwnerClientId { get; private set; }
        public bool IsSpawned { get; private set; }

        public void Spawn() => SpawnWithOwner(0);

        public void SpawnAsPlayerObject(ulong clientId)
        {
            NetworkManager.Singleton.ConnectedClients[clientId].PlayerObject = this;
            SpawnWithOwner(clientId);
        }

        private void SpawnWithOwner(ulong clientId)
        {
            if (!NetworkManager.Singleton.IsServer) throw new InvalidOperationException("Only the server can spawn a NetworkObject.");
            OwnerClientId = clientId;
            IsSpawned = true;
            foreach (var behaviour in gameObject.GetComponentsInChildren<NetworkBehaviour>()) behaviour.OnNetworkSpawn();
        }
    }

    public abstract class NetworkBehaviour : MonoBehaviour
    {
        public NetworkManager NetworkManager => NetworkManager.Singleton;
        public NetworkObject NetworkObject => GetComponent<NetworkObject>();
        public bool IsServer => NetworkManager != null && NetworkManager.IsServer;
        public bool IsOwner => NetworkObject != null && NetworkObject.IsSpawned && NetworkObject.OwnerClientId == NetworkManager.LocalClientId;
        public virtual void OnNetworkSpawn() { }
        public virtual void OnNetworkDespawn() { }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class ServerRpcAttribute : Attribute
    {
        public bool RequireOwnership = true;
    }

    /// <summary>Filled in by the network with the calling client; a call on the host is from client 0.</summary>
    public struct ServerRpcParams
    {
        public ServerRpcReceiveParams Receive;
    }

    public struct ServerRpcReceiveParams
    {
        public ulong SenderClientId;
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class ClientRpcAttribute : Attribute { }
}
