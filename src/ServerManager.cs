/*
 * Runs the game's networking through Unity's legacy Network and MasterServer APIs as one
 * persistent object. At startup it tests NAT capabilities, then hosts or joins servers, lists the
 * hosts registered with the master server, and loads levels in step across peers. A joining client
 * asks the server for the player list and game settings, and the server answers it directly; after
 * the list arrives, the client announces itself to the others. Player records and game settings
 * live in GameManager, and status text goes through UIManager.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;


public class ServerManager : MonoBehaviour
{
    /// <summary>
    /// Cached singleton, set by Awake for the first instance to wake.
    /// </summary>
    private static ServerManager instance;

    public string startLevel;
    public string lobbyLevel;
    public string[] gameLevels;
    public int serverPort = 25565;

    private bool filterNATHosts = false;
    private bool probingPublicIP = false;
    private ConnectionTesterStatus connectionTestResult = ConnectionTesterStatus.Undetermined;
    private bool doneTesting = false;
    private string testMessage = "Undetermined NAT capabilities";
    private bool useNat = false;
    private float probeTimer;
    private int refreshTime = 3;
    private bool isRefreshing = false;
    private int lastLevelPrefix = 0;

    /// <summary>
    /// Falls back to a scene search when Awake has not run yet; yields null if no ServerManager
    /// exists.
    /// </summary>
    public static ServerManager Instance
    {
        get
        {
            if (instance == null)
                instance = FindObjectOfType<ServerManager>();
            return instance;
        }
    }

    void Awake()
    {
        // Keeps the first instance alive across scene loads and destroys any later copy, so the
        // NAT test starts only once.
        if (!instance)
        {
            instance = this;
            DontDestroyOnLoad(this);
            // RPCs sent on this view go into group 2, which CreateServer and StartGame leave alone
            // when they clear the buffered RPCs of groups 0 and 1.
            GetComponent<NetworkView>().group = 2;
            StartCoroutine("TestConnection");
        }
        else
        {
            Destroy(gameObject);
        }
    }

    void OnConnectedToServer()
    {
        // The client loads the lobby with a prefix one above the last one used. It then passes its
        // own NetworkPlayer so the server can address its replies to this client alone.
        StartCoroutine(LoadLevel(lobbyLevel, lastLevelPrefix + 1));
        GetComponent<NetworkView>().RPC("SendPlayerList", RPCMode.Server, Network.player);
        GetComponent<NetworkView>().RPC("SendGameSetting", RPCMode.Server, Network.player);
    }

    void OnDisconnectedFromServer(NetworkDisconnection info)
    {
        // Clears local player records and returns to the start level whenever the connection ends.
        GameManager.Instance.ClearPlayerList();
        MasterServer.UnregisterHost();
        Application.LoadLevel(startLevel);
    }

    void OnPlayerConnected(NetworkPlayer p)
    {
        // Server side, and only in the first game level: every peer other than the newcomer sends
        // its name tag (see SendPlayerNameTag).
        if (Application.loadedLevelName == gameLevels[0])
        {
            GetComponent<NetworkView>().RPC("SendPlayerNameTag", RPCMode.All, p);
        }
    }

    void OnPlayerDisconnected(NetworkPlayer p)
    {
        GetComponent<NetworkView>().RPC("UnregisterPlayer", RPCMode.All, p);
        // Removes the leaver's buffered RPCs and networked objects so later joiners don't replay
        // or receive them, then rebuilds the lobby or scoreboard for the remaining peers.
        Network.RemoveRPCs(p);
        Network.DestroyPlayerObjects(p);
        if (Application.loadedLevelName == lobbyLevel)
        {
            GameManager.Instance.gameObject.GetComponent<NetworkView>().RPC("InitializeLobby", RPCMode.All);
        }
        else if (Application.loadedLevelName == gameLevels[0])
        {
            GameManager.Instance.gameObject.GetComponent<NetworkView>().RPC("InitializeScoreboard", RPCMode.All);
        }
    }
    
    //Creates a new server based on the settings set in the GameManager
    public void CreateServer()
    {
        if (Network.peerType == NetworkPeerType.Disconnected)
        {
            // The connection count excludes the host itself, so a serverSize of 8 allows 7
            // incoming connections.
            Network.InitializeServer(GameManager.Instance.serverSize - 1, serverPort, useNat);
            MasterServer.RegisterHost(GameManager.Instance.gameType, GameManager.Instance.serverName);
            // Clears buffered RPCs from earlier sessions so new clients don't replay them.
            Network.RemoveRPCsInGroup(0);
            Network.RemoveRPCsInGroup(1);
            StartCoroutine(LoadLevel(lobbyLevel, lastLevelPrefix + 1));
        }
    }

    //Connects to the server with the given GUID (host data)
    public void Connect(HostData data)
    {
        Network.Connect(data);
    }

    //Connects to the given IP 
    public void DirectConnect(string ip)
    {
        // An empty address is ignored; the port is always serverPort.
        if (ip != string.Empty)
            Network.Connect(ip, serverPort);
    }

    //Initializes the server list
    public void RefreshServers()
    {
        // The guard stops a second poll loop from starting while one is running.
        if (!isRefreshing)
        {
            MasterServer.ClearHostList();
            MasterServer.RequestHostList(GameManager.Instance.gameType);
            StartCoroutine("PollHostRepeating");
        }
    }

    //Asks if the game has NAT capabilities
    public void RetestConnection()
    {
        UIManager.Instance.SetTestConnectionText("Testing Connection...");
        probingPublicIP = false;
        doneTesting = false;
        // Passing true forces a fresh test instead of a cached result; the coroutine then polls
        // until the status settles.
        connectionTestResult = Network.TestConnection(true);
        StartCoroutine("TestConnection");
    }

    // Kicks the given player from the current server
    public void KickPlayer(NetworkPlayer player)
    {
        if (Network.isServer)
        {
            // Targets only that player, so Disconnect runs on the kicked client's machine.
            GetComponent<NetworkView>().RPC("Disconnect", player);
        }
    }

    // Starts the game
    public void StartGame()
    {
        Network.RemoveRPCsInGroup(0);
        Network.RemoveRPCsInGroup(1);
        // AllBuffered makes clients that join later also load the game level when they receive
        // buffered RPCs.
        GetComponent<NetworkView>().RPC("LoadLevel", RPCMode.AllBuffered, gameLevels[0], lastLevelPrefix + 1);
    }

    //Populates the server list
    private IEnumerator PollHostRepeating()
    {
        UIManager.Instance.ClearServerListPanel();
        UIManager.Instance.ToggleRefreshingText(true);
        isRefreshing = true;
        // Timeout of refreshTime seconds, after which RefreshTimer clears isRefreshing to end the
        // loop.
        StartCoroutine("RefreshTimer", refreshTime);
        while (isRefreshing)
        {
            HostData[] hosts = MasterServer.PollHostList();
            // The first non-empty poll ends the refresh and cancels the timeout, so each host is
            // spawned into the list only once.
            if (hosts.Length > 0)
            {
                isRefreshing = false;
                UIManager.Instance.ToggleRefreshingText(false);
                StopCoroutine("RefreshTimer");
                for (int i = 0; i < hosts.Length; i++)
                {
                    if (!filterNATHosts || !hosts[i].useNat)
                        UIManager.Instance.SpawnHostUI(hosts[i]);
                }
            }
            yield return null;
        }
    }

    /// <summary>
    /// Ends an empty refresh after the given seconds and hides the refreshing text.
    /// </summary>
    private IEnumerator RefreshTimer(float seconds)
    {
        yield return new WaitForSeconds(seconds);
        isRefreshing = false;
        UIManager.Instance.ToggleRefreshingText(false);
    }

    //Checks the servers NAT capabilities for Network Address Translation
    private IEnumerator TestConnection()
    {
        // Calls Network.TestConnection once per frame until a status marks the test done;
        // Undetermined just waits another frame.
        while (!doneTesting)
        {
            connectionTestResult = Network.TestConnection();
            switch (connectionTestResult)
            {
                case ConnectionTesterStatus.Error:
                    testMessage = "Problem determining NAT capabilities";
                    doneTesting = true;
                    UIManager.Instance.SetTestConnectionText(testMessage);
                    break;
                case ConnectionTesterStatus.Undetermined:
                    break;
                case ConnectionTesterStatus.PublicIPIsConnectable:
                    testMessage = "Directly connectable public IP address.";
                    useNat = false;
                    doneTesting = true;
                    UIManager.Instance.SetTestConnectionText(testMessage);
                    break;
                case ConnectionTesterStatus.PublicIPPortBlocked:
                    testMessage = "Non-connectble public IP address (port " + serverPort + " blocked), running a server is impossible.";
                    useNat = false;
                    // If no NAT punchthrough test has been performed on this public IP, force a test
                    if (!probingPublicIP)
                    {
                        Debug.Log("Testing if firewall can be circumvented");
                        connectionTestResult = Network.TestConnectionNAT();
                        probingPublicIP = true;
                        probeTimer = Time.time + 10;
                    }
                    // NAT punchthrough test was performed but timed out
                    else if (Time.time > probeTimer)
                    {
                        probingPublicIP = false;        // reset
                        useNat = true;
                        doneTesting = true;
                        UIManager.Instance.SetTestConnectionText(testMessage);
                    }
                    break;
                // doneTesting stays false here, so the loop keeps polling and rewrites this text
                // every frame until another status arrives.
                case ConnectionTesterStatus.PublicIPNoServerStarted:
                    testMessage = "Public IP address but server not initialized, it must be started to check server accessibility. Restart connection test when ready.";
                    UIManager.Instance.SetTestConnectionText(testMessage);
                    break;
                case ConnectionTesterStatus.LimitedNATPunchthroughPortRestricted:
                    testMessage = "Limited NAT punchthrough capabilities. Cannot connect to all types of NAT servers.";
                    useNat = true;
                    doneTesting = true;
                    UIManager.Instance.SetTestConnectionText(testMessage);
                    break;
                case ConnectionTesterStatus.LimitedNATPunchthroughSymmetric:
                    testMessage = "Limited NAT punchthrough capabilities. Cannot connect to all types of NAT servers. Running a server is ill adviced as not everyone can connect.";
                    useNat = true;
                    doneTesting = true;
                    UIManager.Instance.SetTestConnectionText(testMessage);
                    break;
                case ConnectionTesterStatus.NATpunchthroughAddressRestrictedCone:
                case ConnectionTesterStatus.NATpunchthroughFullCone:
                    testMessage = "NAT punchthrough capable. Can connect to all servers and receive connections from all clients. Enabling NAT punchthrough functionality.";
                    useNat = true;
                    doneTesting = true;
                    UIManager.Instance.SetTestConnectionText(testMessage);
                    break;
            }
            yield return null;
        }
    }

    /// <summary>
    /// Called locally and as a buffered RPC; records the prefix so the next load uses the value one
    /// higher.
    /// </summary>
    [RPC]
    private IEnumerator LoadLevel(string level, int levelPrefix)
    {
        lastLevelPrefix = levelPrefix;

        // There is no reason to send any more data over the network on the default channel,
        // because we are about to load the level, thus all those objects will get deleted anyway
        Network.SetSendingEnabled(0, false);

        // We need to stop receiving because first the level gets loaded.
        // Once the level is loaded, rpc's and other state update attached to objects in the level are allowed to fire
        Network.isMessageQueueRunning = false;

        // All network views loaded from a level will get a prefix into their NetworkViewID.
        // This will prevent old updates from clients leaking into a newly created scene.
        Network.SetLevelPrefix(levelPrefix);
        Application.LoadLevel(level);
        // Waiting two frames lets the level load finish before message handling and sending
        // resume.
        yield return null;
        yield return null;
        // Allow receiving data again
        Network.isMessageQueueRunning = true;
        // Now the level has been loaded and we can start sending out data to clients
        Network.SetSendingEnabled(0, true);
        // Tells every object in the new scene that loading has finished; DontRequireReceiver
        // avoids errors for objects without a handler.
        foreach (GameObject go in FindObjectsOfType(typeof(GameObject)))
            go.SendMessage("OnNetworkLoadedLevel", SendMessageOptions.DontRequireReceiver);
    }

    /// <summary>
    /// Runs on a kicked client through KickPlayer's RPC, or when called locally; it leaves the
    /// session and drops any master-server registration.
    /// </summary>
    [RPC]
    public void Disconnect()
    {
        GameManager.Instance.ClearPlayerList();
        Network.Disconnect();
        MasterServer.UnregisterHost();
    }

    /// <summary>
    /// Received once for each existing player from SendPlayerList, and from each newcomer
    /// announcing itself.
    /// </summary>
    [RPC]
    private void RegisterPlayer(string otherName, NetworkPlayer otherPlayer)
    {
        GameManager.Instance.AddPlayer(otherName, otherPlayer);
    }

    [RPC]
    private void UnregisterPlayer(NetworkPlayer player)
    {
        GameManager.Instance.RemovePlayer(player);
    }

    [RPC]
    private void SendPlayerNameTag(NetworkPlayer player)
    {
        // Each peer other than the given player broadcasts its own name tag to the rest.
        if (player != Network.player)
            GameManager.Instance.Player.GetComponent<NetworkView>().RPC("SetNameTag", RPCMode.Others,GameManager.Instance.PlayerName);

    }

    [RPC]
    private void SendPlayerScore(NetworkPlayer player)
    {
        // Each peer other than the given player broadcasts its kills, deaths and score so that the
        // newcomer's scoreboard fills in.
        if (player != Network.player)
            GameManager.Instance.GetComponent<NetworkView>().RPC("UpdateScoreboard", RPCMode.Others, GameManager.Instance.PlayerName, GameManager.Instance.PlayerInfo.killCount, GameManager.Instance.PlayerInfo.deathCount, GameManager.Instance.PlayerInfo.score);
    }

    /// <summary>
    /// Client side, after the server has sent the whole list. It creates the local player,
    /// announces it to the other peers, then sets up the lobby or scoreboard for the level that is
    /// loaded.
    /// </summary>
    [RPC]
    private void PlayerListReceived()
    {
        GameManager.Instance.InitializePlayer();
        GetComponent<NetworkView>().RPC("RegisterPlayer", RPCMode.Others, GameManager.Instance.PlayerName,Network.player);

        if (Application.loadedLevelName == lobbyLevel)
        {
            GameManager.Instance.gameObject.GetComponent<NetworkView>().RPC("InitializeLobby", RPCMode.All);
        }
        if (Application.loadedLevelName == gameLevels[0])
        {
            GameManager.Instance.Player.GetComponent<NetworkView>().RPC("SetNameTag", RPCMode.Others, GameManager.Instance.PlayerName);
            GameManager.Instance.gameObject.GetComponent<NetworkView>().RPC("InitializeScoreboard", RPCMode.All);
            // Passing this client's own NetworkPlayer makes every other peer send its score, while
            // this peer skips itself.
            GetComponent<NetworkView>().RPC("SendPlayerScore", RPCMode.All, Network.player);
        }
    }

    //Sends out the local player list to a newly joined player
    [RPC]
    private IEnumerator SendPlayerList(NetworkPlayer requestingPlayer)
    {
        // Server only. PlayerListReceived is sent inside the loop, after the last entry, so it
        // goes out only when the list has at least one player.
        if (Network.isServer)
        {
            int count = GameManager.Instance.PlayerList.Count;
            for (int i = 0; i < count; i++)
            {
                GetComponent<NetworkView>().RPC("RegisterPlayer", requestingPlayer, GameManager.Instance.PlayerList[i].name, GameManager.Instance.PlayerList[i].networkPlayer);
                if (i == count - 1)
                    GetComponent<NetworkView>().RPC("PlayerListReceived", requestingPlayer);
            }
            yield return null;
        }
    }

    //Sends out the game settings to a newly joined player
    [RPC]
    private IEnumerator SendGameSetting(NetworkPlayer requestingPlayer)
    {
        // Server only: sends bot count, health pickups, death time and auto-respawn to the
        // requester alone.
        if (Network.isServer)
        {
            GameManager.Instance.GetComponent<NetworkView>().RPC("SetGameSetting", requestingPlayer, GameManager.Instance.botCount, GameManager.Instance.healthPickupCount, GameManager.Instance.deathTime, GameManager.Instance.autoRespawn);
            yield return null;
        }
    }
}
