/*
 * Builds the Multiplayer scene's managers, UI texts, spawn points and player prefab under one
 * inactive root, then activates it so every script wakes with its references in place. Each test
 * starts from a reset engine and usually hosts first. It then calls the lobby, matchmaking, race
 * and spawn scripts directly, or as a client's ServerRpc. Finally it checks the texts, logs,
 * active scene and player positions they leave behind. The camera tests spawn player objects by
 * hand to see which owner receives a map camera.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.SceneManagement;
using Xunit;

public class MultiplayerTests : EngineTest
{
    /// <summary>
    /// root parents every scene script so one SetActive wakes them all; playerPrefab is also the
    /// NetworkManager's player prefab, so a change to it after construction affects later spawns,
    /// as the camera test relies on.
    /// </summary>
    private readonly GameObject root, playerPrefab;
    private readonly NetworkManager network;
    private readonly Transform[] spawnPoints;
    /// <summary>
    /// status and countdown are wired into LobbyUI, readyText and lobbyCountdown into LobbySystem,
    /// so the tests can read what each of the two scripts displayed.
    /// </summary>
    private readonly TextMeshProUGUI status, countdown, readyText, lobbyCountdown;

    // The Multiplayer scene as its Inspector wires it; nothing is started yet.
    public MultiplayerTests()
    {
        root = Inactive("Multiplayer");
        playerPrefab = Engine.Prefab("Player");
        network = Add<NetworkManager>("NetworkManager");
        // The prefab is assigned before it gets its NetworkObject; both only need to be in place
        // before Host or StartClient is called.
        network.NetworkConfig.PlayerPrefab = playerPrefab;
        playerPrefab.AddComponent<NetworkObject>();
        var cameraSetup = playerPrefab.AddComponent<PlayerCameraSetup>();
        // These keys match the names registered with Addressables in the loop below, so the setup
        // can resolve both cameras.
        cameraSetup.cityCameraPrefab = new AssetReferenceGameObject("City Camera");
        cameraSetup.desertCameraPrefab = new AssetReferenceGameObject("Desert Camera");
        foreach (string name in new[] { "City Camera", "Desert Camera" })
        {
            var camera = Engine.Prefab(name);
            // Camera and listener start disabled; CameraOf later asserts both enabled, so turning
            // them on is up to the camera setup on the player.
            camera.AddComponent<Camera>().enabled = false;
            camera.AddComponent<AudioListener>().enabled = false;
            Addressables.Register(name, camera);
        }
        // Four distinct points at x = 0, 4, 8 and 12, so a player's position shows which index it
        // received; for example, index 2 sits at x = 8.
        spawnPoints = Enumerable.Range(0, 4).Select(i => new GameObject("Spawn Point").transform).ToArray();
        for (int i = 0; i < 4; i++) spawnPoints[i].position = new Vector3(4 * i, 0, 0);

        Add<LobbyManager>("Lobby Manager");
        Add<MatchMakingManager>("Matchmaking");
        Add<MultiplayerRaceManager>("Race Manager");
        // The spawn manager gets the same array the tests compare positions against.
        Add<MultiplayerSpawnManager>("Spawn Manager").spawnPoints = spawnPoints;
        var ui = Add<LobbyUI>("Lobby UI");
        ui.statusText = status = Add<TextMeshProUGUI>("Status");
        ui.countdownText = countdown = Add<TextMeshProUGUI>("Countdown");
        var lobby = Add<LobbySystem>("Lobby System");
        lobby.playersReadyText = readyText = Add<TextMeshProUGUI>("Players Ready");
        lobby.countdownText = lobbyCountdown = Add<TextMeshProUGUI>("Lobby Countdown");
        // Activating last wakes every script with all Inspector fields already assigned.
        root.SetActive(true);
    }

    /// <summary>
    /// Adds a named child of root, so the component wakes with the scene at activation, or at once
    /// when root is already active, as in the tests.
    /// </summary>
    private T Add<T>(string name) where T : Component
    {
        var gameObject = new GameObject(name);
        gameObject.transform.SetParent(root.transform);
        return gameObject.AddComponent<T>();
    }

    /// <summary>
    /// One frame after StartHost lets scripts that react to the server starting do so before the
    /// test continues.
    /// </summary>
    private void Host()
    {
        network.StartHost();
        Engine.Frame();
    }

    [Fact]
    public void StartMultiplayerHostsAndSpawnsTheLevel()
    {
        // Registered under the key the starter's AssetReference names, so the load can succeed.
        Addressables.Register("Level", Engine.Prefab("Level").AddComponent<NetworkObject>().gameObject);
        Add<StartMultiplayer>("Starter").Set("multiplayerLevelPrefab", new AssetReference("Level"));
        // 0.2 s of simulated time gives the asynchronous load and spawn time to finish.
        Engine.Run(0.2f);
        Assert.True(network.IsServer && network.IsClient);
        Assert.True(Object.FindAnyObjectByType<NetworkObject>().IsSpawned);

        // The network is already hosting and "Unknown" was never registered, so both log lines are
        // expected from this second starter.
        Add<StartMultiplayer>("Second Starter").Set("multiplayerLevelPrefab", new AssetReference("Unknown"));
        Engine.Run(0.2f);
        Assert.Contains("Multiplayer session already running.", Engine.Logs);
        Assert.Contains("Error: Failed to Load Multiplayer Level.", Engine.Logs);
    }

    [Fact]
    public void AClientLeavesTheLevelToTheServer()
    {
        Addressables.Register("Level", Engine.Prefab("Level").AddComponent<NetworkObject>().gameObject);
        // Started as a client only, so the starter must neither host nor put any NetworkObject
        // into the scene.
        network.StartClient();
        Add<StartMultiplayer>("Starter").Set("multiplayerLevelPrefab", new AssetReference("Level"));
        Engine.Run(0.2f);
        Assert.False(network.IsServer);
        Assert.Null(Object.FindAnyObjectByType<NetworkObject>());
    }

    [Fact]
    public void LobbyListKeepsEachPlayerOnceOnTheServerOnly()
    {
        Engine.Frame();
        // The == comparison uses Unity's overloaded equality; before any host, no LobbyManager
        // instance is set even after a frame.
        Assert.True(LobbyManager.Instance == null);

        Host();
        // The entries added through Instance are read back from this object, so the test expects
        // Instance to refer to the LobbyManager added after hosting.
        var lobby = Add<LobbyManager>("Server Lobby");
        Engine.Frame();
        // Id 1 is added twice, yet the list keeps first-add order without duplicates: [1, 2].
        foreach (ulong id in new ulong[] { 1, 2, 1 }) LobbyManager.Instance.AddPlayerToLobby(id);
        Assert.Equal(new ulong[] { 1, 2 }, lobby.GetActivePlayers());
        lobby.ClearLobby();
        Assert.Empty(lobby.GetActivePlayers());
    }

    [Fact]
    public void FullLobbyCountsDownToTheRaceScene()
    {
        Host();
        var lobby = LobbySystem.Instance;
        // Joining before ActivateLobby is not counted, so the text still reads 0/4.
        lobby.PlayerJoined(1);
        Assert.Equal("Players Ready 0/4", readyText.text);
        lobby.ActivateLobby();
        // Ids 1, 2 and 3 plus a repeated 3, followed by id 9 leaving without having joined, leave
        // the count at 3.
        foreach (ulong id in new ulong[] { 1, 2, 3, 3 }) lobby.PlayerJoined(id);
        lobby.PlayerLeft(9);
        Assert.Equal("Players Ready 3/4", readyText.text);
        // The fourth distinct player fills the lobby and shows the countdown.
        lobby.PlayerJoined(4);
        Assert.True(lobbyCountdown.gameObject.activeSelf);
        // Leaving during the countdown cancels it: after 12 s the countdown is hidden and the race
        // scene never loaded.
        lobby.PlayerLeft(4);
        Engine.Run(12);
        Assert.False(lobbyCountdown.gameObject.activeSelf);
        Assert.NotEqual("RaceScene", SceneManager.GetActiveScene().name);

        lobby.PlayerJoined(4);
        // Each distinct countdown text is recorded frame by frame; the cap of 500 ends the loop if
        // "Go!" never appears.
        var shown = new List<string> { lobbyCountdown.text };
        while (lobbyCountdown.text != "Go!" && shown.Count < 500)
        {
            Engine.Frame();
            if (shown.Last() != lobbyCountdown.text) shown.Add(lobbyCountdown.text);
        }
        // The expected sequence is eleven texts: "Race Starting In: 10" down to 1, then "Go!".
        Assert.Equal(Enumerable.Range(1, 10).Reverse().Select(n => $"Race Starting In: {n}").Append("Go!"), shown);
        Assert.NotEqual("RaceScene", SceneManager.GetActiveScene().name);
        // The scene is not yet loaded when "Go!" first shows, but is within one further second.
        Engine.Run(1);
        Assert.Equal("RaceScene", SceneManager.GetActiveScene().name);
        lobby.OnBackButtonClicked();
        Assert.Contains("Back to Main Menu clicked!", Engine.Logs);
    }

    [Fact]
    public void LobbyDisplayCountsDownAndStartsTheRace()
    {
        Host();
        var ui = LobbyUI.Instance;
        // LobbyUI's format has a colon, unlike LobbySystem's "Players Ready 3/4".
        ui.UpdatePlayersReady(3);
        Assert.Equal("Players Ready: 3/4", status.text);
        ui.ResetLobbyUI();
        Assert.Equal("Players Ready: 0/4", status.text);
        ui.SetStatusText("Waiting");
        Assert.Equal("Waiting", status.text);

        // Four ready players start a 15 s countdown shown in a size-40 tag.
        ui.UpdatePlayersReady(4);
        Assert.Equal("<size=40>Race Starting In: 15</size>", countdown.text);
        // 15.2 s covers the full count plus a margin for the frame that shows "Go!".
        Engine.Run(15.2f);
        Assert.Equal("<size=50>Go!</size>", countdown.text);
        // Waits up to 20 frames for the countdown object to hide.
        for (int i = 0; i < 20 && countdown.gameObject.activeSelf; i++) Engine.Frame();
        // The green rich-text status shows first and is replaced by plain text one frame later.
        Assert.Equal("<color=green>Race Started!</color>", status.text);
        Assert.False(countdown.gameObject.activeSelf);
        Engine.Frame();
        Assert.Equal("Race Started!", status.text);
        Assert.Equal("CityCircuit", SceneManager.GetActiveScene().name);
        ui.OnBackButtonClicked();
        Assert.Contains("Returning to Main Menu...", Engine.Logs);
    }

    [Fact]
    public void FourQueuedPlayersRaceAtTheSpawnPoints()
    {
        Host();
        // Three clients besides the host make four connected clients, matching the four spawn
        // points.
        for (int i = 0; i < 3; i++) network.ConnectClient();
        var matchmaking = MatchMakingManager.Instance;
        // From supplies the sender id; queuing id 1 twice keeps a single entry, giving [0, 1, 2].
        foreach (ulong id in new ulong[] { 0, 1, 1, 2 }) matchmaking.QueuePlayerServerRpc(From(id));
        Assert.Equal(new ulong[] { 0, 1, 2 }, LobbyManager.Instance.GetActivePlayers());
        Assert.Equal("Players Ready: 0/4", status.text);
        // Readying id 1 twice counts once, so two of four are ready.
        foreach (ulong id in new ulong[] { 0, 1, 1 }) matchmaking.SetPlayerReadyServerRpc(From(id));
        Assert.Equal("Players Ready: 2/4", status.text);

        // The fourth queued player fills the match: the lobby list empties and one of the three
        // race scenes is loaded within the call.
        matchmaking.QueuePlayerServerRpc(From(3));
        Assert.Empty(LobbyManager.Instance.GetActivePlayers());
        Assert.Contains(SceneManager.GetActiveScene().name, new[] { "CityCircuit", "DesertDash", "JungleRush" });
        // 2.5 s lets the players be placed after the scene change.
        Engine.Run(2.5f);
        var players = network.ConnectedClients.Values.Select(c => c.PlayerObject.transform).ToList();
        // The players' positions equal the four spawn points, compared in the order each
        // collection yields them.
        Assert.Equal(spawnPoints.Select(p => p.position), players.Select(p => p.position));
        // Across the four players only one child camera exists, matching the owner-only camera
        // rule tested below.
        Assert.Equal(1, players.Sum(p => p.childCount));
        Assert.Equal("Race Started!", status.text);
    }

    // A ServerRpc as the network delivers it from a client.
    private static ServerRpcParams From(ulong clientId) => new ServerRpcParams { Receive = new ServerRpcReceiveParams { SenderClientId = clientId } };

    [Fact]
    public void RaceStartsOnlyOnTheServer()
    {
        // Without a server the RPC must not change the scene, even after 3 s.
        Engine.Frame();
        MultiplayerRaceManager.Instance.StartRaceServerRpc("DesertDash");
        Engine.Run(3);
        Assert.NotEqual("DesertDash", SceneManager.GetActiveScene().name);

        network.StartHost();
        // Once hosting, the scene changes within the call, while player placement needs the frame
        // after it.
        MultiplayerRaceManager.Instance.StartRaceServerRpc("DesertDash");
        Assert.Equal("DesertDash", SceneManager.GetActiveScene().name);
        Engine.Frame();
        // The host's own client, id 0, gets spawn point 0.
        Assert.Equal(spawnPoints[0].position, network.ConnectedClients[0].PlayerObject.transform.position);
        Assert.Equal("Race Started!", status.text);
    }

    [Fact]
    public void EachConnectingClientGetsTheNextSpawnPoint()
    {
        Host();
        var spawner = MultiplayerSpawnManager.Instance;
        // Only two points, so the third client to connect runs out of them.
        spawner.spawnPoints = spawnPoints.Take(2).ToArray();
        spawner.gameObject.AddComponent<NetworkObject>().Spawn();
        // Points are handed out in connection order: the first connecting client gets point 0 and
        // the second point 1; the third causes the error log.
        ulong first = network.ConnectClient(), second = network.ConnectClient();
        network.ConnectClient();
        Assert.Contains("Error: Not enough spawn points for all players!", Engine.Logs);
        Assert.Equal(spawnPoints[0].position, network.ConnectedClients[first].PlayerObject.transform.position);
        Assert.Equal(spawnPoints[1].position, network.ConnectedClients[second].PlayerObject.transform.position);
        // Each player object is owned by the client it was spawned for.
        Assert.Equal(second, network.ConnectedClients[second].PlayerObject.OwnerClientId);

        // SpawnPlayers places connected players from the start of the list, moving the host's
        // player, client 0, onto point 0.
        spawner.SpawnPlayers();
        Assert.Equal(spawnPoints[0].position, network.ConnectedClients[0].PlayerObject.transform.position);
    }

    [Fact]
    public void OnlyTheOwnersPlayerGetsTheSelectedMapsCamera()
    {
        Host();
        // With no map saved, the host's own player gets the city camera.
        Assert.Equal("City Camera(Clone)", CameraOf(SpawnPlayer(0)));
        // A player owned by another client gets no camera at all.
        Assert.Null(CameraOf(SpawnPlayer(network.ConnectClient())));
        PlayerPrefs.SetString("SelectedMap", "Desert");
        Assert.Equal("Desert Camera(Clone)", CameraOf(SpawnPlayer(0)));
        // An unknown map name falls back to the city camera and logs the error.
        PlayerPrefs.SetString("SelectedMap", "Moon");
        Assert.Equal("City Camera(Clone)", CameraOf(SpawnPlayer(0)));
        Assert.Contains("Error: Invalid map name! Loading default City Camera.", Engine.Logs);

        // With "Moon" still saved, the fallback city reference now points at an unregistered key,
        // so the load fails: no camera and an error log.
        playerPrefab.GetComponent<PlayerCameraSetup>().cityCameraPrefab = new AssetReferenceGameObject("Missing");
        Assert.Null(CameraOf(SpawnPlayer(0)));
        Assert.Contains("Error: Failed to load the map-specific camera!", Engine.Logs);
    }

    /// <summary>
    /// Instantiates and spawns a player for the given owner, then runs a frame so the camera load
    /// can complete before CameraOf reads its children.
    /// </summary>
    private GameObject SpawnPlayer(ulong clientId)
    {
        GameObject player = Object.Instantiate(playerPrefab);
        player.GetComponent<NetworkObject>().SpawnAsPlayerObject(clientId);
        Engine.Frame();
        return player;
    }

    /// <summary>
    /// Returns the first child's name, or null when the player has none; any camera found must have
    /// its Camera and AudioListener enabled and sit at local (0, 5, -10).
    /// </summary>
    private static string CameraOf(GameObject player)
    {
        if (player.transform.childCount == 0) return null;
        Transform camera = player.transform.GetChild(0);
        Assert.True(camera.GetComponent<Camera>().enabled && camera.GetComponent<AudioListener>().enabled);
        Assert.Equal(new Vector3(0, 5, -10), camera.localPosition);
        return camera.gameObject.name;
    }
}
