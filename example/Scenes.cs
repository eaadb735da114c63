/*
 * The levels "StartMenu" and "Lobby" and the menus' prefabs, laid out in code as the editor's scenes
 * would hold them, with the Inspector values and the Inspector-only button clicks.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public static class Scenes
{
    /// <summary>
    /// MakePrefabs creates these menu prefabs once. StartMenu hands three of them to the UIManager,
    /// and OptionMenu gives resolutionChoice to the resolution dropdown, including the copy the
    /// game level builds.
    /// </summary>
    static GameObject hostEntry, playerRow, scoreRow, resolutionChoice;

    public static void Setup()
    {
        // StartMenu reads GameLevel's prefab fields, so both prefab sets are made first. The
        // levels are handed over as methods and are not built here.
        MakePrefabs();
        GameLevel.MakePrefabs();
        Engine.AddLevel("StartMenu", StartMenu);
        Engine.AddLevel("Lobby", Lobby);
        Engine.AddLevel("Game", GameLevel.Build);
    }

    public static GameObject Make(string name, Transform parent = null)
    {
        GameObject go = new GameObject(name);
        // SetParent keeps the world position, so a new child stays at the world origin until its
        // localPosition is set, as GameLevel.Child does.
        go.transform.SetParent(parent);
        return go;
    }

    public static Text Label(string name, Transform parent, string text)
    {
        Text label = Make(name, parent).AddComponent<Text>();
        label.text = text;
        return label;
    }

    public static Button MakeButton(string name, Transform parent)
    {
        return Make(name, parent).AddComponent<Button>();
    }

    public static InputField Field(string name, Transform parent, string text = "")
    {
        InputField field = Make(name, parent).AddComponent<InputField>();
        field.text = text;
        return field;
    }

    /// <summary>A slider, with a number field as its child when it has one.</summary>
    public static Slider MakeSlider(string name, Transform parent, float max, float value, bool withField = true)
    {
        Slider slider = Make(name, parent).AddComponent<Slider>();
        slider.maxValue = max;
        slider.value = value;
        // The number field is a child named InputField that holds the starting value as text;
        // DeathTimeSlider starts with "3". Program's "type DeathTimeSlider/InputField 5" reaches
        // it by that path.
        if (withField) Field("InputField", slider.transform, value.ToString());
        return slider;
    }

    /// <summary>A dropdown: its button shows the menu text; the mask holds the panel of choices.</summary>
    public static UIDropdownMenu Dropdown(string name, Transform parent, string textName, string current, params string[] choices)
    {
        // Every name inside the dropdown comes from this prefix. "ServerSizeMenu" gives
        // ServerSizeButton, ServerSizeMask, ServerSizePanel and choice buttons ServerSize2 up to
        // ServerSize32. Spaces are dropped, so "Team Deathmatch" becomes GameTypeTeamDeathmatch.
        string prefix = name.Replace("Menu", "");
        UIDropdownMenu menu = Make(name, parent).AddComponent<UIDropdownMenu>();
        menu.dropdownButton = MakeButton(prefix + "Button", menu.transform);
        // The label under the dropdown button starts with the current choice, such as "32" for the
        // server size, and is kept as menuText.
        menu.menuText = Label(textName, menu.dropdownButton.transform, current);
        menu.dropdownMask = Make(prefix + "Mask", menu.transform);
        menu.dropdownPanel = Make(prefix + "Panel", menu.dropdownMask.transform);
        // Each choice is a button whose child Text holds the choice as written, spaces included.
        // ToArray runs the Select at once, so the buttons exist on return.
        menu.buttons = choices.Select(c =>
        {
            Button b = MakeButton(prefix + c.Replace(" ", ""), menu.dropdownPanel.transform);
            Label("Text", b.transform, c);
            return b;
        }).ToArray();
        // The click is registered by method name on the menu, the way an Inspector-set click is
        // stored.
        menu.dropdownButton.onClick.AddPersistentListener(menu, "ToggleDropdownMenu");
        return menu;
    }

    /// <summary>The option menu, in the start menu and in the game.</summary>
    public static void OptionMenu(Transform parent)
    {
        GameObject options = Make("OptionMenu", parent);
        Label("Checkmark", MakeButton("FullscreenButton", options.transform).transform, "X");
        // The resolution dropdown is built with no choice buttons and an empty label. Unlike the
        // other dropdowns, it gets isResolution and the ResolutionChoice prefab.
        UIDropdownMenu resolution = Dropdown("ResolutionMenu", options.transform, "ResolutionText", "");
        resolution.isResolution = true;
        resolution.buttonPrefab = resolutionChoice;
        // Volume runs up to 1, starts there and has no number field. The UIVolume on the same
        // object is handed this slider.
        Slider volume = MakeSlider("VolumeSlider", options.transform, 1f, 1f, false);
        volume.gameObject.AddComponent<UIVolume>().mVolumeSlider = volume;
    }

    static void MakePrefabs()
    {
        // Each prefab is built as a scene root and passed to Engine.MakePrefab; the returned
        // object is what the static field keeps.
        Button entry = MakeButton("ServerEntry", null);
        UIHost host = entry.gameObject.AddComponent<UIHost>();
        host.gameNameIP = Label("GameNameIP", entry.transform, "");
        host.gameCapacity = Label("GameCapacity", entry.transform, "");
        // A click on a server entry calls JoinServer on that entry's own UIHost, just as the kick
        // button below calls Kick on its own row.
        entry.onClick.AddPersistentListener(host, "JoinServer");
        hostEntry = Engine.MakePrefab(entry.gameObject);

        UIPlayer player = Make("PlayerRow").AddComponent<UIPlayer>();
        player.nameText = Label("NameText", player.transform, "");
        player.pingText = Label("PingText", player.transform, "");
        player.kickButton = MakeButton("KickButton", player.transform);
        player.kickButton.onClick.AddPersistentListener(player, "Kick");
        playerRow = Engine.MakePrefab(player.gameObject);

        UIScore score = Make("ScoreRow").AddComponent<UIScore>();
        score.nameText = Label("NameText", score.transform, "");
        score.killsText = Label("KillsText", score.transform, "");
        score.deathsText = Label("DeathsText", score.transform, "");
        score.scoreText = Label("ScoreValueText", score.transform, "");
        score.pingText = Label("PingText", score.transform, "");
        scoreRow = Engine.MakePrefab(score.gameObject);

        Button choice = MakeButton("ResolutionChoice", null);
        Label("Text", choice.transform, "");
        resolutionChoice = Engine.MakePrefab(choice.gameObject);
    }

    static void StartMenu()
    {
        // Only this level makes the managers. The GameManager gets the player, bot and pickup
        // prefabs, which GameLevel.MakePrefabs has filled by then.
        GameManager game = Make("GameManager").AddComponent<GameManager>();
        game.gameObject.AddComponent<NetworkView>();
        game.playerPrefab = GameLevel.PlayerPrefab;
        game.aiPrefab = GameLevel.BotPrefab;
        game.pickupPrefab = GameLevel.PickupPrefab;

        ServerManager server = Make("ServerManager").AddComponent<ServerManager>();
        server.gameObject.AddComponent<NetworkView>();
        // These are the same three names that Setup passes to Engine.AddLevel.
        server.startLevel = "StartMenu";
        server.lobbyLevel = "Lobby";
        server.gameLevels = new[] { "Game" };
        server.serverPort = 25565;

        UIManager ui = Make("UIManager").AddComponent<UIManager>();
        ui.hostUIPrefab = hostEntry;
        ui.playerUIPrefab = playerRow;
        ui.scoreUIPrefab = scoreRow;
        Make("InputManager").AddComponent<InputManager>();

        Transform canvas = Make("Canvas").transform;
        Transform start = Make("StartMenu", canvas).transform;
        Field("NameInputField", start);
        MakeButton("ConfirmNameButton", start);
        Label("PlayerNameText", start, "Player Name: Player");
        MakeButton("HostButton", start);
        MakeButton("DirectConnectionButton", start);
        MakeButton("OptionButton", start);
        MakeButton("QuitButton", start);
        MakeButton("RefreshServersButton", start);
        Label("RefreshingText", start, "Refreshing");
        Make("ServerListPanel", start);

        Transform hostMenu = Make("HostMenu", canvas).transform;
        Field("ServerNameInputField", hostMenu);
        Field("PasswordInputField", hostMenu);
        // Each dropdown's current text is one of its choices: 32 of 2 to 32 players, Deathmatch,
        // and the Normal bot level.
        Dropdown("ServerSizeMenu", hostMenu, "ServerSizeText", "32", "2", "4", "8", "16", "32");
        Dropdown("GameTypeMenu", hostMenu, "GameTypeText", "Deathmatch", "Deathmatch", "Team Deathmatch");
        Dropdown("BotLevelMenu", hostMenu, "BotLevelText", "Normal", "Easy", "Normal", "Hard");
        // Bots and pickups start at 0 and the death time at 3. Each slider has a maximum of 10 and
        // a number field.
        MakeSlider("BotSizeSlider", hostMenu, 10f, 0f);
        MakeSlider("PickupSizeSlider", hostMenu, 10f, 0f);
        MakeSlider("DeathTimeSlider", hostMenu, 10f, 3f);
        Label("Checkmark", MakeButton("AutoRespawnButton", hostMenu).transform, "X");
        MakeButton("CreateServerButton", hostMenu);

        Transform connect = Make("ConnectMenu", canvas).transform;
        Field("IPInputField", connect);
        MakeButton("ConfirmConnectButton", connect);
        Label("TestConnectionText", connect, "");
        MakeButton("RetestConnectionButton", connect);

        OptionMenu(canvas);
        MakeButton("BackButton", canvas);
    }

    static void Lobby()
    {
        Transform canvas = Make("Canvas").transform;
        // The lobby level holds only a canvas with the player list panel and two buttons.
        Make("PlayerListPanel", canvas);
        MakeButton("StartButton", canvas);
        MakeButton("DisconnectButton", canvas);
    }
}
