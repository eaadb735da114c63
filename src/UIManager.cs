using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

public class UIManager : MonoBehaviour
{
    #region Singleton

    private static UIManager instance;

    /// <summary>
    /// Lazily get the singleton instance.
    /// </summary>
    public static UIManager Instance
    {
        get
        {
            if (instance == null)
            {
                instance = FindObjectOfType<UIManager>();
            }

            return instance;
        }
    }

    #endregion

    #region Fields

    /// <summary>
    /// This object is instantiated when a Host is spawned on the local computer.
    /// </summary>
    public GameObject hostUIPrefab;

    /// <summary>
    /// This object is instantiated when a Player is spawned on the network.
    /// </summary>
    public GameObject playerUIPrefab;

    /// <summary>
    /// This object is instantiated when the score list is updated.
    /// </summary>
    public GameObject scoreUIPrefab;

    /// <summary>
    /// Holds instantiated objects of playerUIPrefab.
    /// </summary>
    List<GameObject> playerUIObjects;

    /// <summary>
    /// Holds instantiated objects of scoreUIPrefab.
    /// </summary>
    List<GameObject> scoreUIObjects;

    /// <summary>
    /// Holds the time before respawning when the player dies.
    /// </summary>
    float deathTimer;

    /// <summary>
    /// This button enables/disables auto respawning for the player.
    /// </summary>
    Button autoRespawnButton;

    /// <summary>
    /// This button goes to the previous menu when clicked.
    /// </summary>
    Button backButton;

    /// <summary>
    /// This button confirms the player's name.
    /// </summary>
    Button confirmNameButton;

    /// <summary>
    /// This button connects to the direct connection IP.
    /// </summary>
    Button confirmConnectButton;

    /// <summary>
    /// This button creates a new server when clicked.
    /// </summary>
    Button createButton;

    /// <summary>
    /// This button enables/disables the direct connection menu.
    /// </summary>
    Button directConnectButton;

    /// <summary>
    /// This button disconnects clients from the lobby.
    /// </summary>
    Button disconnectButton;

    /// <summary>
    /// This button enables/disables fullscreen.
    /// </summary>
    Button fullscreenButton;

    /// <summary>
    /// This button enables/disables the host menu.
    /// </summary>
    Button hostButton;

    /// <summary>
    /// This button shows the option menu when clicked.
    /// </summary>
    Button optionButton;

    /// <summary>
    /// This button refreshes the server list when clicked.
    /// </summary>
    Button refreshButton;

    /// <summary>
    /// This button respawns the player when clicked.
    /// </summary>
    Button respawnButton;

    /// <summary>
    /// This button retests the connection in the direct connection menu.
    /// </summary>
    Button retestButton;

    /// <summary>
    /// This button starts the game from the lobby when clicked.
    /// </summary>
    Button startButton;

    /// <summary>
    /// This button quits the game when clicked.
    /// </summary>
    Button quitButton;

    /// <summary>
    /// This object's visibility toggles with the direct connection button.
    /// </summary>
    GameObject connectMenu;

    /// <summary>
    /// This object's visibility toggles with the in-game menu.
    /// </summary>
    GameObject gameMenu;

    /// <summary>
    /// This object's visibility toggles with the host button.
    /// </summary>
    GameObject hostMenu;

    /// <summary>
    /// This object's visibility toggles with the option button.
    /// </summary>
    GameObject optionMenu;

    /// <summary>
    /// Holds the resolution dropdown menu.
    /// </summary>
    GameObject resolutionMenu;

    /// <summary>
    /// This object's visibility toggles when the score list is shown.
    /// </summary>
    GameObject scoreMenu;

    /// <summary>
    /// This object's visibility toggles when the back button is pressed.
    /// </summary>
    GameObject startMenu;

    /// <summary>
    /// Sets the IP address used in a direct connection.
    /// </summary>
    InputField ipField;

    /// <summary>
    /// Sets the player name.
    /// </summary>
    InputField nameInputField;
    
    /// <summary>
    /// Sets the server password.
    /// </summary>
    InputField passwordInputField;

    /// <summary>
    /// Sets the server name.
    /// </summary>
    InputField serverNameInputField;

    /// <summary>
    /// Displays all clients that are currently connected.
    /// </summary>
    Transform playerListPanel;

    /// <summary>
    /// Displays the deaths and kills each client has achieved.
    /// </summary>
    Transform scoreListPanel;

    /// <summary>
    /// Displays all active servers on the LAN.
    /// </summary>
    Transform serverListPanel;

    /// <summary>
    /// Displays the level the bots will use.
    /// </summary>
    Text botLevelText;

    /// <summary>
    /// Displays death time until the player is respawned.
    /// </summary>
    Text deathTimeText;

    /// <summary>
    /// Displays the game type the bots will use.
    /// </summary>
    Text gameTypeText;

    /// <summary>
    /// Displays the player's chosen name.
    /// </summary>
    Text playerNameText;

    /// <summary>
    /// Displays when the server list is updating in the background.
    /// </summary>
    Text refreshingText;

    /// <summary>
    /// Displays the player's death and kill status.
    /// </summary>
    Text scoreText;

    /// <summary>
    /// Displays the max connections allowed when creating a new server.
    /// </summary>
    Text serverSizeText;

    /// <summary>
    /// Displays progress when trying to connect to a new server.
    /// </summary>
    Text testConnectionText;

    /// <summary>
    /// Adjusts how many bots spawn in the game.
    /// </summary>
    Slider botSizeSlider;

    /// <summary>
    /// Adjusts how many health pickups spawn in the game.
    /// </summary>
    Slider pickupSizeSlider;

    /// <summary>
    /// Adjusts how long until the player is respawned when killed.
    /// </summary>
    Slider deathTimeSlider;

    #endregion

    #region Methods

    /// <summary>
    /// Ensures only one GameObject of this type can exist.
    /// </summary>
    void Awake()
    {
        if (instance == null)
        {
            instance = this;
            DontDestroyOnLoad(this);

            playerUIObjects = new List<GameObject>();
            scoreUIObjects = new List<GameObject>();

            connectMenu = GameObject.Find("ConnectMenu");
            hostMenu = GameObject.Find("HostMenu");
            optionMenu = GameObject.Find("OptionMenu");
            resolutionMenu = GameObject.Find("ResolutionMenu");
            startMenu = GameObject.Find("StartMenu");

            autoRespawnButton = GameObject.Find("AutoRespawnButton").GetComponent<Button>();
            backButton = GameObject.Find("BackButton").GetComponent<Button>();
            confirmNameButton = GameObject.Find("ConfirmNameButton").GetComponent<Button>();
            confirmConnectButton = GameObject.Find("ConfirmConnectButton").GetComponent<Button>();
            createButton = GameObject.Find("CreateServerButton").GetComponent<Button>();
            directConnectButton = GameObject.Find("DirectConnectionButton").GetComponent<Button>();
            fullscreenButton = GameObject.Find("FullscreenButton").GetComponent<Button>();
            hostButton = GameObject.Find("HostButton").GetComponent<Button>();
            optionButton = GameObject.Find("OptionButton").GetComponent<Button>();
            refreshButton = GameObject.Find("RefreshServersButton").GetComponent<Button>();
            retestButton = GameObject.Find("RetestConnectionButton").GetComponent<Button>();
            quitButton = GameObject.Find("QuitButton").GetComponent<Button>();

            ipField = GameObject.Find("IPInputField").GetComponent<InputField>();
            nameInputField = GameObject.Find("NameInputField").GetComponent<InputField>();
            passwordInputField = GameObject.Find("PasswordInputField").GetComponent<InputField>();
            serverNameInputField = GameObject.Find("ServerNameInputField").GetComponent<InputField>();

            serverListPanel = GameObject.Find("ServerListPanel").transform;

            botLevelText = GameObject.Find("BotLevelText").GetComponent<Text>();
            gameTypeText = GameObject.Find("GameTypeText").GetComponent<Text>();
            playerNameText = GameObject.Find("PlayerNameText").GetComponent<Text>();
            refreshingText = GameObject.Find("RefreshingText").GetComponent<Text>();
            serverSizeText = GameObject.Find("ServerSizeText").GetComponent<Text>();
            testConnectionText = GameObject.Find("TestConnectionText").GetComponent<Text>();

            botSizeSlider = GameObject.Find("BotSizeSlider").GetComponent<Slider>();
            pickupSizeSlider = GameObject.Find("PickupSizeSlider").GetComponent<Slider>();
            deathTimeSlider = GameObject.Find("DeathTimeSlider").GetComponent<Slider>();

            autoRespawnButton.onClick.AddListener(delegate { ToggleAutoRespawn(); });
            backButton.onClick.AddListener(delegate { Back(); });
            confirmNameButton.onClick.AddListener(delegate { SetPlayerName(); });
            confirmConnectButton.onClick.AddListener(delegate { DirectConnect(); });
            createButton.onClick.AddListener(delegate { CreateServer(); });
            directConnectButton.onClick.AddListener(delegate { ToggleConnectMenu(); });
            fullscreenButton.onClick.AddListener(delegate { ToggleFullscreen(); });
            hostButton.onClick.AddListener(delegate { ToggleHostMenu(); });
            optionButton.onClick.AddListener(delegate { ToggleOptionMenu(); });
            refreshButton.onClick.AddListener(delegate { RefreshServer(); });
            retestButton.onClick.AddListener(delegate { RetestConnection(); });
            quitButton.onClick.AddListener(delegate { Quit(); });

            ipField.onValueChange.AddListener(delegate { SetIP(); });
            nameInputField.onValueChange.AddListener(delegate { SetPlayerName(); });
            passwordInputField.onValueChange.AddListener(delegate { SetServerPassword(); });
            serverNameInputField.onValueChange.AddListener(delegate { SetServerName(); });

            ipField.onEndEdit.AddListener(delegate { SetIP(); });
            nameInputField.onEndEdit.AddListener(delegate { SetPlayerName(); });
            passwordInputField.onEndEdit.AddListener(delegate { SetServerPassword(); });
            serverNameInputField.onEndEdit.AddListener(delegate { SetServerName(); });

            botSizeSlider.GetComponentInChildren<InputField>().onValueChange.AddListener(delegate { SetBotSizeSlider(); });
            pickupSizeSlider.GetComponentInChildren<InputField>().onValueChange.AddListener(delegate { SetPickupSizeSlider(); });
            deathTimeSlider.GetComponentInChildren<InputField>().onValueChange.AddListener(delegate { SetDeathTimeSlider(); });

            botSizeSlider.GetComponentInChildren<InputField>().onEndEdit.AddListener(delegate { SetBotSizeSlider(); });
            pickupSizeSlider.GetComponentInChildren<InputField>().onEndEdit.AddListener(delegate { SetPickupSizeSlider(); });
            deathTimeSlider.GetComponentInChildren<InputField>().onEndEdit.AddListener(delegate { SetDeathTimeSlider(); });

            botSizeSlider.onValueChanged.AddListener(delegate { SetBotSizeText(); });
            pickupSizeSlider.onValueChanged.AddListener(delegate { SetPickupSizeText(); });
            deathTimeSlider.onValueChanged.AddListener(delegate { SetDeathTimeText(); });

            // Default fullscreen option is enabled.
            fullscreenButton.GetComponentInChildren<Text>().enabled = Screen.fullScreen;
            connectMenu.SetActive(false);
            hostMenu.SetActive(false);
            optionMenu.SetActive(false);
            refreshingText.gameObject.SetActive(false);
        }
        else
        {
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// Displays a timer counting down until the player spawns after being killed.
    /// </summary>
    void Update()
    {
        if (Application.loadedLevelName == ServerManager.Instance.gameLevels[0])
        {
            if (GameManager.Instance.Player == null)
            {
                return;
            }

            if (GameManager.Instance.deathTime > 0 && !GameManager.Instance.Player.IsAlive && !respawnButton.gameObject.activeSelf)
            {
                deathTimeText.gameObject.SetActive(true);
                deathTimeText.text = "Respawning in...\t" + deathTimer.ToString("n2");
                deathTimer -= Time.deltaTime;
            }
            else
            {
                deathTimeText.gameObject.SetActive(false);
                deathTimer = GameManager.Instance.deathTime;
            }
        }
    }

    /// <summary>
    /// Sets the mouse cursor state and the UI references for the loaded level.
    /// </summary>
    void OnLevelWasLoaded(int level)
    {
        // Start menu level.
        if (level == 0)
        {
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;

            StartCoroutine("ResetReferences");
        }
        // Lobby level.
        else if (level == 1)
        {
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;

            disconnectButton = GameObject.Find("DisconnectButton").GetComponent<Button>();
            startButton = GameObject.Find("StartButton").GetComponent<Button>();
            
            playerListPanel = GameObject.Find("PlayerListPanel").transform;

            disconnectButton.onClick.AddListener(delegate { Disconnect(); });
            startButton.onClick.AddListener(delegate { StartGame(); });

            if (Network.isClient)
            {
                startButton.gameObject.SetActive(false);
            }
        }
        // Game level.
        else if (level == 2)
        {
            Cursor.lockState = CursorLockMode.Locked;
            Cursor.visible = false;

            gameMenu = GameObject.Find("GameMenu");
            optionMenu = GameObject.Find("OptionMenu");
            resolutionMenu = GameObject.Find("ResolutionMenu");
            scoreMenu = GameObject.Find("ScoreMenu");

            respawnButton = GameObject.Find("RespawnButton").GetComponent<Button>();
            optionButton = GameObject.Find("OptionButton").GetComponent<Button>();
            disconnectButton = GameObject.Find("DisconnectButton").GetComponent<Button>();
            fullscreenButton = GameObject.Find("FullscreenButton").GetComponent<Button>();

            scoreListPanel = GameObject.Find("ScoreListPanel").transform;

            scoreText = GameObject.Find("ScoreText").GetComponent<Text>();
            deathTimeText = GameObject.Find("DeathTimeText").GetComponent<Text>();

            respawnButton.onClick.AddListener(delegate { Respawn(); });
            optionButton.onClick.AddListener(delegate { ToggleOptionMenu(); });
            disconnectButton.onClick.AddListener(delegate { Disconnect(); });
            fullscreenButton.onClick.AddListener(delegate { ToggleFullscreen(); });

            deathTimer = GameManager.Instance.deathTime;

            // Default fullscreen option is enabled.
            fullscreenButton.GetComponentInChildren<Text>().enabled = Screen.fullScreen;
            respawnButton.gameObject.SetActive(false);
            gameMenu.SetActive(false);
            optionMenu.SetActive(false);
            scoreMenu.SetActive(false);
            scoreText.gameObject.SetActive(false);
            deathTimeText.gameObject.SetActive(false);
        }
    }

    #region StartMenu

    /// <summary>
    /// This will hide the start menu to populate in host menu controls.
    /// </summary>
    void ToggleHostMenu()
    {
        backButton.GetComponent<Transform>().SetParent(hostMenu.transform);

        connectMenu.SetActive(false);
        hostMenu.SetActive(true);
        optionMenu.SetActive(false);
        startMenu.SetActive(false);
    }

    /// <summary>
    /// This will hide the start menu to show the direct connection menu.
    /// </summary>
    void ToggleConnectMenu()
    {
        backButton.GetComponent<Transform>().SetParent(connectMenu.transform);

        connectMenu.SetActive(true);
        hostMenu.SetActive(false);
        optionMenu.SetActive(false);
        startMenu.SetActive(false);
    }

    /// <summary>
    /// This will get the level and hide either the start or game menu.
    /// </summary>
    void ToggleOptionMenu()
    {
        if (Application.loadedLevelName == ServerManager.Instance.startLevel)
        {
            backButton.GetComponent<Transform>().SetParent(optionMenu.transform);

            connectMenu.SetActive(false);
            hostMenu.SetActive(false);
            optionMenu.SetActive(true);
            startMenu.SetActive(false);
        }
        else if (Application.loadedLevelName == ServerManager.Instance.gameLevels[0])
        {
            gameMenu.SetActive(false);
            optionMenu.SetActive(true);
        }
    }

    /// <summary>
    /// If the back button is visible the connection and host menus will hide, while the start menu will show.
    /// </summary>
    public void Back()
    {
        if (backButton.gameObject.activeSelf)
        {

            connectMenu.SetActive(false);
            hostMenu.SetActive(false);
            optionMenu.SetActive(false);
            startMenu.SetActive(true);
        }
    }

    /// <summary>
    /// Creates a new server on the LAN with the host menu values for this client.
    /// </summary>
    void CreateServer()
    {
        // Quick fix for both button and enter key press.
        if (GameManager.Instance.serverName == string.Empty)
        {
            GameManager.Instance.serverName = GameManager.Instance.PlayerName + "'s Game";
        }

        SetServerSize();
        SetGameType();
        SetBotLevel();
        SetBotSize();
        SetPickupSize();
        SetDeathTime();
        ServerManager.Instance.CreateServer();
    }

    /// <summary>
    /// Refreshes the LAN server list.
    /// </summary>
    void RefreshServer()
    {
        ServerManager.Instance.RefreshServers();
    }

    /// <summary>
    /// Retests the direct connection IP for a successful connection.
    /// </summary>
    void RetestConnection()
    {
        ServerManager.Instance.RetestConnection();
    }

    /// <summary>
    /// Connects to the desired IP address.
    /// </summary>
    void DirectConnect()
    {
        SetIP();
        ServerManager.Instance.DirectConnect(GameManager.Instance.hostIP);
    }

    /// <summary>
    /// Quits the application.
    /// </summary>
    void Quit()
    {
        GameManager.Instance.Quit();
    }

    /// <summary>
    /// Sets the player's name.
    /// </summary>
    public void SetPlayerName()
    {
        GameManager.Instance.ConfirmPlayerName(nameInputField.text);
    }

    /// <summary>
    /// Sets the player's name text.
    /// </summary>
    public void SetPlayerNameText(string text)
    {
        playerNameText.text = "<color='black'>Player Name: </color>" + text;
    }

    /// <summary>
    /// Sets the direct connection IP.
    /// </summary>
    public void SetIP()
    {
        GameManager.Instance.hostIP = ipField.text;
    }

    /// <summary>
    /// Sets the refreshing text active from a coroutine.
    /// </summary>
    public void ToggleRefreshingText(bool active)
    {
        refreshingText.gameObject.SetActive(active);
    }

    /// <summary>
    /// Sets the test connection text from a coroutine.
    /// </summary>
    public void SetTestConnectionText(string text)
    {
        if (testConnectionText)
        {
            testConnectionText.text = text;
        }
    }

    /// <summary>
    /// Clears all children in the server list panel when the refresh button is clicked.
    /// </summary>
    public void ClearServerListPanel()
    {
        if (serverListPanel.childCount > 0)
        {
            foreach (Transform child in serverListPanel)
            {
                Destroy(child.gameObject);
            }
        }
    }

    /// <summary>
    /// Spawns a new game object to represent the host object from the server list.
    /// </summary>
    /// <param name="host">The servers host data.</param>
    public void SpawnHostUI(HostData host)
    {
        GameObject go = Instantiate(hostUIPrefab);
        go.transform.SetParent(serverListPanel);
        go.transform.localScale = Vector3.one;

        UIHost uiHost = go.GetComponent<UIHost>();
        uiHost.SetHostData(host);
    }

    /// <summary>
    /// Toggles fullscreen and displays proper checkmark.
    /// </summary>
    public void ToggleFullscreen()
    {
        if (!Screen.fullScreen)
        {
            resolutionMenu.GetComponent<UIDropdownMenu>().SetResolution(Screen.resolutions.Length - 1);
            resolutionMenu.GetComponent<UIDropdownMenu>().dropdownButton.interactable = false;
            Screen.fullScreen = true;
        }
        else
        {
            resolutionMenu.GetComponent<UIDropdownMenu>().dropdownButton.interactable = true;
            Screen.fullScreen = false;
        }

        StartCoroutine("SetFullscreenCheckmark");
    }

    /// <summary>
    /// Waits for screen resolution solution to change before changing checkmark visibility.
    /// </summary>
    IEnumerator SetFullscreenCheckmark()
    {
        yield return null;
        yield return null;

        fullscreenButton.GetComponentInChildren<Text>().enabled = Screen.fullScreen;
    }

    /// <summary>
    /// Starts the game from the lobby.
    /// </summary>
    void StartGame()
    {
        ServerManager.Instance.StartGame();
    }

    #endregion

    #region LobbyMenu

    /// <summary>
    /// Disconnects the client from the lobby.
    /// </summary>
    void Disconnect()
    {
        ServerManager.Instance.Disconnect();
    }

    /// <summary>
    /// Destroys all children of playerListPanel.
    /// </summary>
    public void ClearPlayerListPanel()
    {
        playerUIObjects.Clear();

        if (playerListPanel != null && playerListPanel.childCount > 0)
        {
            foreach (Transform child in playerListPanel)
            {
                Destroy(child.gameObject);
            }
        }
    }

    /// <summary>
    /// Spawns a new UI element to display each connected player.
    /// </summary>
    /// <param name="player">The player to spawn UI for.</param>
    public void SpawnPlayerUI(PlayerInfo player)
    {
        if (playerListPanel == null)
        {
            playerListPanel = GameObject.Find("PlayerListPanel").transform;
        }

        GameObject go = Instantiate(playerUIPrefab);
        go.transform.SetParent(playerListPanel);
        go.transform.localScale = Vector3.one;

        UIPlayer uiPlayer = go.GetComponent<UIPlayer>();
        uiPlayer.Owner = player.networkPlayer;
        uiPlayer.OwnerName = player.name;

        uiPlayer.SetNameText(player.name);

        playerUIObjects.Add(go);
    }

    #endregion

    #region GameMenu

    /// <summary>
    /// Sets the value for server name.
    /// </summary>
    public void SetServerName()
    {
        GameManager.Instance.serverName = serverNameInputField.text;
    }

    /// <summary>
    /// Sets the value for server size.
    /// </summary>
    public void SetServerSize()
    {
        GameManager.Instance.serverSize = int.Parse(serverSizeText.text);
    }

    /// <summary>
    /// Sets the value for server password.
    /// </summary>
    public void SetServerPassword()
    {
        GameManager.Instance.password = passwordInputField.text;
    }

    /// <summary>
    /// Sets the value for game type.
    /// </summary>
    public void SetGameType()
    {
        GameManager.Instance.gameType = gameTypeText.text;
    }

    /// <summary>
    /// Sets value and text for bot size slider.
    /// </summary>
    public void SetBotSizeSlider()
    {
        float typed;
        if (!float.TryParse(botSizeSlider.GetComponentInChildren<InputField>().text, out typed))
        {
            return;
        }

        float value = Mathf.Clamp(typed, 0, botSizeSlider.maxValue);
 
        botSizeSlider.GetComponentInChildren<InputField>().text = value.ToString();
        botSizeSlider.value = value;
    }

    /// <summary>
    /// Sets input field to current bot size slider value.
    /// </summary>
    public void SetBotSizeText()
    {
        botSizeSlider.GetComponentInChildren<InputField>().text = botSizeSlider.value.ToString();
    }

    /// <summary>
    /// Sets the value for bot size.
    /// </summary>
    public void SetBotSize()
    {
        float typed;
        if (!float.TryParse(botSizeSlider.GetComponentInChildren<InputField>().text, out typed) || botSizeSlider.value != typed)
        {
            Debug.Log("bot size slider != input field text");
        }

        GameManager.Instance.botCount = (int)botSizeSlider.value;
    }

    /// <summary>
    /// Sets the value for bot level.
    /// </summary>
    public void SetBotLevel()
    {
        GameManager.Instance.botLevel = botLevelText.text;
    }

    /// <summary>
    /// Sets value and text for the pickup size slider.
    /// </summary>
    public void SetPickupSizeSlider()
    {
        float typed;
        if (!float.TryParse(pickupSizeSlider.GetComponentInChildren<InputField>().text, out typed))
        {
            return;
        }

        float value = Mathf.Clamp(typed, 0, pickupSizeSlider.maxValue);

        pickupSizeSlider.GetComponentInChildren<InputField>().text = value.ToString();
        pickupSizeSlider.value = value;
    }

    /// <summary>
    /// Sets input field to current pickup size slider value.
    /// </summary>
    public void SetPickupSizeText()
    {
        pickupSizeSlider.GetComponentInChildren<InputField>().text = pickupSizeSlider.value.ToString();
    }

    /// <summary>
    /// Sets the value for pickup size.
    /// </summary>
    public void SetPickupSize()
    {
        float typed;
        if (!float.TryParse(pickupSizeSlider.GetComponentInChildren<InputField>().text, out typed) || pickupSizeSlider.value != typed)
        {
            Debug.Log("pickup size slider != input field text");
        }

        GameManager.Instance.healthPickupCount = (int)pickupSizeSlider.value;
    }

    /// <summary>
    /// Sets value and text for the death time slider.
    /// </summary>
    public void SetDeathTimeSlider()
    {
        float typed;
        if (!float.TryParse(deathTimeSlider.GetComponentInChildren<InputField>().text, out typed))
        {
            return;
        }

        float value = Mathf.Clamp(typed, 0, deathTimeSlider.maxValue);

        deathTimeSlider.GetComponentInChildren<InputField>().text = value.ToString();
        deathTimeSlider.value = value;
    }

    /// <summary>
    /// Sets input field to current death time slider value.
    /// </summary>
    public void SetDeathTimeText()
    {
        deathTimeSlider.GetComponentInChildren<InputField>().text = deathTimeSlider.value.ToString();
    }

    /// <summary>
    /// Sets the value for death time.
    /// </summary>
    public void SetDeathTime()
    {
        GameManager.Instance.deathTime = deathTimeSlider.value;
    }

    /// <summary>
    /// Sets player respawn to automatic or on button click.
    /// </summary>
    public void ToggleAutoRespawn()
    {
        GameManager.Instance.autoRespawn = !GameManager.Instance.autoRespawn;
        autoRespawnButton.GetComponentInChildren<Text>().enabled = GameManager.Instance.autoRespawn;
    }

    /// <summary>
    /// Enables/Disables game menu and sets cursor lock state.
    /// </summary>
    public void ToggleGameMenu()
    {
        if (gameMenu.activeSelf || optionMenu.activeSelf)
        {
            if (!respawnButton.gameObject.activeSelf)
            {
                Cursor.lockState = CursorLockMode.Locked;
                Cursor.visible = false;
            }

            gameMenu.SetActive(false);
            optionMenu.SetActive(false);
        }
        else
        {
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;

            gameMenu.SetActive(true);
        }
    }

    /// <summary>
    /// Toggles the score menu's visibility.
    /// </summary>
    /// <param name="active">Sets active value.</param>
    public void ToggleScoreMenu(bool active)
    {
        scoreMenu.SetActive(active);
    }

    /// <summary>
    /// Sends the respawn RPC for the player to everyone.
    /// </summary>
    void Respawn()
    {
        GameManager.Instance.Player.gameObject.GetComponent<NetworkView>().RPC("Respawn", RPCMode.All);
    }

    /// <summary>
    /// Clears all UI objects for score list panel.
    /// </summary>
    public void ClearScoreListPanel()
    {
        scoreUIObjects.Clear();

        if (scoreListPanel.childCount > 0)
        {
            foreach (Transform child in scoreListPanel)
            {
                Destroy(child.gameObject);
            }
        }
    }

    /// <summary>
    /// Spawns a score UI object for a player.
    /// </summary>
    /// <param name="player">Player to spawn UI for.</param>
    public void SpawnScoreUI(PlayerInfo player)
    {
        GameObject go = Instantiate(scoreUIPrefab);
        go.transform.SetParent(scoreListPanel);
        go.transform.localScale = Vector3.one;

        UIScore uiScore = go.GetComponent<UIScore>();
        uiScore.OwnerName = player.name;
        uiScore.SetNameText(player.name);
        uiScore.SetKillsText(player.killCount);
        uiScore.SetDeathsText(player.deathCount);
        uiScore.SetScoreText(player.score);

        scoreUIObjects.Add(go);
    }

    /// <summary>
    /// Updates the score list panel UI elements.
    /// </summary>
    /// <param name="playerName">Name to update.</param>
    /// <param name="kills">Kills to update.</param>
    /// <param name="deaths">Deaths to update.</param>
    /// <param name="score">Score to update.</param>
    public void UpdateScoreUI(string playerName, int kills, int deaths, int score)
    {
        foreach (GameObject child in scoreUIObjects)
        {
            UIScore uiScore = child.GetComponent<UIScore>();

            if (uiScore.OwnerName == playerName)
            {
                uiScore.SetKillsText(kills);
                uiScore.SetDeathsText(deaths);
                uiScore.SetScoreText(score);

                break;
            }
        }
    }

    /// <summary>
    /// Sets a value to the respawnButton visibility.
    /// </summary>
    /// <param name="active">Sets visible value.</param>
    public void SetRespawnButton(bool active)
    {
        respawnButton.gameObject.SetActive(active);
    }

    /// <summary>
    /// Toggles a score text object to show that a player was killed.
    /// </summary>
    /// <param name="name">Name of player that was killed by.</param>
    public void ToggleDeathText(string name)
    {
        StopCoroutine("ScoreTextTimer");

        if (name == string.Empty)
        {
            scoreText.text = "<color='red'>You were killed by a bot</color>";
            scoreText.gameObject.SetActive(true);
        }
        else
        {
            scoreText.text = "<color='red'>You were killed by </color>" + name;
            scoreText.gameObject.SetActive(true);
        }
        
        StartCoroutine("ScoreTextTimer");
    }

    /// <summary>
    /// Toggles a score text object to show that a player was killed.
    /// </summary>
    /// <param name="name">Name of player that was killed.</param>
    public void ToggleKillText(string name)
    {
        StopCoroutine("ScoreTextTimer");

        scoreText.text = "<color='lime'>You killed </color>" + name;
        scoreText.gameObject.SetActive(true);

        StartCoroutine("ScoreTextTimer");
    }

    /// <summary>
    /// Displays scoreText for three seconds.
    /// </summary>
    IEnumerator ScoreTextTimer()
    {
        yield return new WaitForSeconds(3);
        scoreText.gameObject.SetActive(false);
    }

    #endregion

    /// <summary>
    /// Updates the ping text element for the player UI.
    /// </summary>
    /// <param name="playerName">Owner name of UI object to update.</param>
    /// <param name="latency">Ping time to display.</param>
    /// <param name="level">Level the UI object belongs to.</param>
    public void UpdatePingUI(string playerName, int latency, string level)
    {
        if (level == ServerManager.Instance.lobbyLevel)
        {
            foreach (GameObject child in playerUIObjects)
            {
                UIPlayer uiPlayer = child.GetComponent<UIPlayer>();

                if (uiPlayer.OwnerName == playerName)
                {
                    uiPlayer.SetPingText(latency);

                    break;
                }
            }
        }
        else if (level == ServerManager.Instance.gameLevels[0])
        {
            foreach (GameObject child in scoreUIObjects)
            {
                UIScore uiScore = child.GetComponent<UIScore>();

                if (uiScore.OwnerName == playerName)
                {
                    uiScore.SetPingText(latency);

                    break;
                }
            }
        }
    }

    /// <summary>
    /// Resets all references for the UI element in the start menu.
    /// Waiting 2 frames for the start level to init correctly.
    /// </summary>
    IEnumerator ResetReferences()
    {
        yield return null;
        yield return null;

        connectMenu = GameObject.Find("ConnectMenu");
        hostMenu = GameObject.Find("HostMenu");
        optionMenu = GameObject.Find("OptionMenu");
        resolutionMenu = GameObject.Find("ResolutionMenu");
        startMenu = GameObject.Find("StartMenu");

        autoRespawnButton = GameObject.Find("AutoRespawnButton").GetComponent<Button>();
        backButton = GameObject.Find("BackButton").GetComponent<Button>();
        confirmNameButton = GameObject.Find("ConfirmNameButton").GetComponent<Button>();
        confirmConnectButton = GameObject.Find("ConfirmConnectButton").GetComponent<Button>();
        createButton = GameObject.Find("CreateServerButton").GetComponent<Button>();
        directConnectButton = GameObject.Find("DirectConnectionButton").GetComponent<Button>();
        fullscreenButton = GameObject.Find("FullscreenButton").GetComponent<Button>();
        hostButton = GameObject.Find("HostButton").GetComponent<Button>();
        optionButton = GameObject.Find("OptionButton").GetComponent<Button>();
        refreshButton = GameObject.Find("RefreshServersButton").GetComponent<Button>();
        retestButton = GameObject.Find("RetestConnectionButton").GetComponent<Button>();
        quitButton = GameObject.Find("QuitButton").GetComponent<Button>();

        ipField = GameObject.Find("IPInputField").GetComponent<InputField>();
        nameInputField = GameObject.Find("NameInputField").GetComponent<InputField>();
        passwordInputField = GameObject.Find("PasswordInputField").GetComponent<InputField>();
        serverNameInputField = GameObject.Find("ServerNameInputField").GetComponent<InputField>();

        serverListPanel = GameObject.Find("ServerListPanel").transform;

        botLevelText = GameObject.Find("BotLevelText").GetComponent<Text>();
        gameTypeText = GameObject.Find("GameTypeText").GetComponent<Text>();
        playerNameText = GameObject.Find("PlayerNameText").GetComponent<Text>();
        refreshingText = GameObject.Find("RefreshingText").GetComponent<Text>();
        serverSizeText = GameObject.Find("ServerSizeText").GetComponent<Text>();
        testConnectionText = GameObject.Find("TestConnectionText").GetComponent<Text>();

        botSizeSlider = GameObject.Find("BotSizeSlider").GetComponent<Slider>();
        pickupSizeSlider = GameObject.Find("PickupSizeSlider").GetComponent<Slider>();
        deathTimeSlider = GameObject.Find("DeathTimeSlider").GetComponent<Slider>();

        autoRespawnButton.onClick.AddListener(delegate { ToggleAutoRespawn(); });
        backButton.onClick.AddListener(delegate { Back(); });
        confirmNameButton.onClick.AddListener(delegate { SetPlayerName(); });
        confirmConnectButton.onClick.AddListener(delegate { DirectConnect(); });
        createButton.onClick.AddListener(delegate { CreateServer(); });
        directConnectButton.onClick.AddListener(delegate { ToggleConnectMenu(); });
        fullscreenButton.onClick.AddListener(delegate { ToggleFullscreen(); });
        hostButton.onClick.AddListener(delegate { ToggleHostMenu(); });
        optionButton.onClick.AddListener(delegate { ToggleOptionMenu(); });
        refreshButton.onClick.AddListener(delegate { RefreshServer(); });
        retestButton.onClick.AddListener(delegate { RetestConnection(); });
        quitButton.onClick.AddListener(delegate { Quit(); });

        ipField.onValueChange.AddListener(delegate { SetIP(); });
        nameInputField.onValueChange.AddListener(delegate { SetPlayerName(); });
        passwordInputField.onValueChange.AddListener(delegate { SetServerPassword(); });
        serverNameInputField.onValueChange.AddListener(delegate { SetServerName(); });

        ipField.onEndEdit.AddListener(delegate { SetIP(); });
        nameInputField.onEndEdit.AddListener(delegate { SetPlayerName(); });
        passwordInputField.onEndEdit.AddListener(delegate { SetServerPassword(); });
        serverNameInputField.onEndEdit.AddListener(delegate { SetServerName(); });

        botSizeSlider.GetComponentInChildren<InputField>().onValueChange.AddListener(delegate { SetBotSizeSlider(); });
        pickupSizeSlider.GetComponentInChildren<InputField>().onValueChange.AddListener(delegate { SetPickupSizeSlider(); });
        deathTimeSlider.GetComponentInChildren<InputField>().onValueChange.AddListener(delegate { SetDeathTimeSlider(); });

        botSizeSlider.GetComponentInChildren<InputField>().onEndEdit.AddListener(delegate { SetBotSizeSlider(); });
        pickupSizeSlider.GetComponentInChildren<InputField>().onEndEdit.AddListener(delegate { SetPickupSizeSlider(); });
        deathTimeSlider.GetComponentInChildren<InputField>().onEndEdit.AddListener(delegate { SetDeathTimeSlider(); });

        botSizeSlider.onValueChanged.AddListener(delegate { SetBotSizeText(); });
        pickupSizeSlider.onValueChanged.AddListener(delegate { SetPickupSizeText(); });
        deathTimeSlider.onValueChanged.AddListener(delegate { SetDeathTimeText(); });

        SetServerSize();
        SetBotSize();
        SetPickupSize();
        SetDeathTime();
        GameManager.Instance.autoRespawn = true;
        SetPlayerNameText(GameManager.Instance.PlayerName);
        ipField.text = GameManager.Instance.hostIP;
        serverNameInputField.text = GameManager.Instance.serverName;
        passwordInputField.text = GameManager.Instance.password;

        // Default fullscreen option is enabled.
        fullscreenButton.GetComponentInChildren<Text>().enabled = Screen.fullScreen;
        connectMenu.SetActive(false);
        hostMenu.SetActive(false);
        optionMenu.SetActive(false);
        refreshingText.gameObject.SetActive(false);

        yield return null;
    }
    #endregion
}
