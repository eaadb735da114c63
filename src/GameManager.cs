using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PlayerInfo
{
    public string name;
    public NetworkPlayer networkPlayer;
    public int killCount;
    public int deathCount;
    public int score;
}

public class GameManager : MonoBehaviour
{
    private static GameManager instance;

    private Player player;
    private PlayerInfo playerInfo;
    private string playerName;
    private List<PlayerInfo> playerList;

    //IP of the host
    public string hostIP = string.Empty;

    //Name of the server
    public string serverName = string.Empty;

    //number of players
    public int serverSize = 32;

    //game type
    public string gameType = "Deathmatch";

    //server password
    public string password = string.Empty;

    // game setting variables
    public int botCount;
    public int healthPickupCount;
    public float deathTime;

    // prefabs
    public GameObject playerPrefab;
    public GameObject aiPrefab;
    public GameObject pickupPrefab;

    //level of bot
    public string botLevel = "Normal";

    //auto respawn
    public bool autoRespawn = true;

    public static GameManager Instance
    {
        get
        {
            if (instance == null)
            {
                instance = FindObjectOfType<GameManager>();
            }

            return instance;
        }
    }

    //public properties
    public Player Player { get { return this.player; } set { this.player = value; } }
    public PlayerInfo PlayerInfo { get { return this.playerInfo; } set { this.playerInfo = value; } }
    public string PlayerName { get { return this.playerName; } set { this.playerName = value; } }
    public List<PlayerInfo> PlayerList { get { return this.playerList; } set { this.playerList = value; } }

    /// <summary>
    /// Called on initialization int the Scene
    /// </summary>
    private void Awake()
    {
        // singleton for game manager
        if (instance == null)
        {
            instance = this;
            DontDestroyOnLoad(this);

            GetComponent<NetworkView>().group = 2;

            this.playerInfo = new PlayerInfo();
            this.playerName = "Player";
            this.playerList = new List<PlayerInfo>();
        }

        else
        {
            Destroy(this.gameObject);
        }
    }

    /// <summary>
    /// No objects spawned when application is initialized 
    /// when level loads
    /// </summary>
    private void OnLevelWasLoaded(int level)
    {
        if (level == 1 && Network.isServer)
        {
            this.InitializePlayer();
            this.InitializeLobby();
        }
    }
    
    /// <summary>
    /// Called by network when a level is successfully loaded for the server and clients
    /// connected.
    /// </summary>
    private void OnNetworkLoadedLevel()
    {
        if (Application.loadedLevelName == ServerManager.Instance.gameLevels[0])
        {
            this.InitializeScoreboard();
            this.SpawnPlayer();

            if (Network.isServer)
            {
                this.SpawnAI();
                this.SpawnPickup();
            }
        }
    }

    //--Private Methods
    /// <summary>
    /// Spawns the player
    /// </summary>
    private void SpawnPlayer()
    {
        Vector3 spawnPosition = SpawnManager.Instance.Spawn();
        Network.Instantiate(this.playerPrefab, spawnPosition, this.transform.rotation, 0);
    }

    /// <summary>
    /// Spawns the AI-controlled blimp in random positions in the map
    /// </summary>
    private void SpawnAI()
    {
        for (int i = 0; i < botCount; i++)
        {
            Debug.Log("Spawning " + botLevel + " bot " + (i + 1));
            Vector3 rand = new Vector3(Random.Range(-1800, 1800),
                Random.Range(400, 1200),
                Random.Range(-1800f, 1800f));

            Network.Instantiate(this.aiPrefab, rand, Quaternion.identity, 0);
        }
    }

    /// <summary>
    /// Spawns the health pickups in random positions in the map
    /// </summary>
    private void SpawnPickup()
    {
        for (int i = 0; i < healthPickupCount; i++)
        {
            Vector3 rand = new Vector3(Random.Range(-1800, 1800),
                Random.Range(400, 1200),
                Random.Range(-1800f, 1800f));

            Network.Instantiate(this.pickupPrefab, rand, Quaternion.identity, 0);
        }
    }

    /// <summary>
    /// Checks if the player name is already used or not, 
    /// adds number to the name (2) then (3) and so on
    /// </summary>
    private void CheckRepeatedName()
    {
        int count = 1;

        foreach (PlayerInfo player in this.playerList)
        {
            if (player.name == playerName || player.name == playerName + "(" + count + ")")
            {
                ++count;
            }
        }
        if (count > 1)
        {
            playerName += ("(" + count + ")");
        }
    }

    /// <summary>
    /// Latency check for every clients (every 1 second)
    /// </summary>
    private IEnumerator PingPlayers()//latency check
    {
        while (true)
        {
            foreach (PlayerInfo player in Instance.PlayerList)
            {
                //Latency measured from server
                int latency = Mathf.Clamp(Network.GetAveragePing(player.networkPlayer), 0, 9999);
                GetComponent<NetworkView>().RPC("UpdatePing", RPCMode.All, player.name,
                    latency, Application.loadedLevelName);
            }
            yield return new WaitForSeconds(1);
        }
    }

    // --Public custom methods
    /// <summary>
    /// Sets the player name, "Player" when none is given
    /// </summary>
    public void ConfirmPlayerName(string name)
    {
        if (name == string.Empty)
            playerName = "Player";
        else
            playerName = name;
        UIManager.Instance.SetPlayerNameText(playerName);
    }

    /// <summary>
    /// Initialize all player's info
    /// </summary>
    public void InitializePlayer()
    {
        this.CheckRepeatedName();

        this.playerInfo.name = this.playerName;
        this.playerInfo.networkPlayer = Network.player;
        this.playerInfo.killCount = 0;
        this.playerInfo.deathCount = 0;
        this.playerInfo.score = 0;
        this.playerList.Add(this.playerInfo);
    }

    /// <summary>
    /// Add other player in this player list
    /// </summary>
    /// <param name="otherName">Name.</param>
    /// <param name="otherPlayer">Player.</param>
    public void AddPlayer(string otherName, NetworkPlayer otherPlayer)
    {
        PlayerInfo info = new PlayerInfo();
        info.name = otherName;
        info.networkPlayer = otherPlayer;
        info.killCount = 0;
        info.deathCount = 0;
        info.score = 0;
        this.playerList.Add(info);
    }

    public void RemovePlayer(NetworkPlayer otherPlayer)
    {
        foreach (PlayerInfo info in this.playerList)
        {
            if (info.networkPlayer == otherPlayer)
            {
                playerList.Remove(info);
                break;
            }
        }
    }

    public void ClearPlayerList()
    {
        this.playerList.Clear();
    }

    public void Quit()
    {
        Application.Quit();
    }

    /// <summary>
    /// Add my death and set death popup up
    /// </summary>
    /// <param name="attackerName">Attacker name.</param>
    public void AddDeath(string attackerName)
    {
        UIManager.Instance.ToggleDeathText(attackerName);
        this.playerInfo.deathCount++;
        this.GetComponent<NetworkView>().RPC("UpdateScoreboard", RPCMode.All, playerName,
            this.playerInfo.killCount, this.playerInfo.deathCount, this.playerInfo.score);
    }

    public void AddScore(int amount)
    {
        this.playerInfo.score += amount;
        this.GetComponent<NetworkView>().RPC("UpdateScoreboard", RPCMode.All, playerName,
            this.playerInfo.killCount, this.playerInfo.deathCount, this.playerInfo.score);
    }

    // -- RPC calls
    /// <summary>
    /// RPC Sets game setting variables
    /// </summary>
    /// <param name="bots">Bots.</param>
    /// <param name="pickups">Pickups.</param>
    /// <param name="dtime">Dtime.</param>
    [RPC]
    public void SetGameSetting(int bots, int pickups, float dtime, bool arspwn)
    {
        this.botCount = bots;
        this.healthPickupCount = pickups;
        this.deathTime = dtime;
        this.autoRespawn = arspwn;
    }

    /// <summary>
    /// RPC - Called when lobby is initialized (Others)
    /// </summary>
    [RPC]
    public void InitializeLobby()
    {
        UIManager.Instance.ClearPlayerListPanel();

        foreach (PlayerInfo player in this.playerList)
        {
            UIManager.Instance.SpawnPlayerUI(player);
        }

        if (Network.isServer)
        {
            StopCoroutine("PingPlayers");
            StartCoroutine("PingPlayers");
        }
    }

    [RPC]
    public void UpdatePing(string playerName, int latency, string level)
    {
        UIManager.Instance.UpdatePingUI(playerName, latency, level);
    }

    /// <summary>
    /// RPC - Called when scoreboard is initialized (Others)
    /// </summary>
    [RPC]
    public void InitializeScoreboard()
    {
        UIManager.Instance.ClearScoreListPanel();

        foreach (PlayerInfo player in this.playerList)
        {
            UIManager.Instance.SpawnScoreUI(player);
        }

        if(Network.isServer)
        {
            StopCoroutine("PingPlayers");
            StartCoroutine("PingPlayers");
        }

    }
    [RPC]
    public void UpdateScoreboard(string name, int kills, int deaths, int score)
    {
        foreach (PlayerInfo player in this.playerList)
        {
            if (player.name == name)
            {
                player.killCount = kills;
                player.deathCount = deaths;
                player.score = score;
            }
        }

        UIManager.Instance.UpdateScoreUI(name, kills, deaths, score);
    }

    [RPC]
    public void AddKill(string myName, string targetName)
    {
        if (playerName != myName)
        {
            return;
        }

        UIManager.Instance.ToggleKillText(targetName);
        this.playerInfo.killCount++;
        this.playerInfo.score += 100;

        this.GetComponent<NetworkView>().RPC("UpdateScoreboard", RPCMode.All, playerName,
            this.playerInfo.killCount, this.playerInfo.deathCount, this.playerInfo.score);
    }
}
