// Jobs of hosting, finding, joining and the lobby through the example, then their rules in-process.
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class LobbyTests
{
    /// <summary>
    /// The server-list row that a refresh shows for a host started as Ann with no server name
    /// typed, on the local address and port 25565; the first test asserts it, so it doubles as
    /// proof of the default name.
    /// </summary>
    const string Entry = "GameNameIP: Ann's Game IP: 127.0.0.1:25565";

    /// <summary>
    /// Clicks the refresh button and then blocks until the given text is on the screen, so the
    /// caller can read the list at once.
    /// </summary>
    static void Refresh(GameProcess game, string text)
    {
        game.Send("click RefreshServersButton");
        game.WaitFor(text);
    }

    // Each name has a row with its ping (pings come every second); the own name is bold.
    static string Lists(GameProcess game, string own, params string[] names)
    {
        // Waiting longer than one second lets at least one ping update fill each PingText before
        // the screen is read.
        game.Send("wait 1.2");
        string screen = game.Show();
        foreach (string n in names)
            Assert.Matches(Regex.Escape("NameText: " + n) + (n == own ? "   <b>" + Regex.Escape(n) + "</b>" : "") + @"\n *PingText: \d+ ms", screen);
        // The count makes the list exact: a row for a name not passed in fails here even when
        // every expected row matched.
        Assert.Equal(names.Length, Regex.Matches(screen, "NameText: ").Count);
        return screen;
    }

    [Fact]
    public void CreateServerRegistersTheDefaultNameAndListsTheHostInBold()
    {
        using GameProcess master = GameProcess.MasterServer(),
            ann = GameProcess.Host("Ann", "type BotSizeSlider/InputField", "type PickupSizeSlider/InputField", "type DeathTimeSlider/InputField"),
            bob = GameProcess.Named("Bob");
        Assert.Contains("[StartButton]", Lists(ann, "Ann", "Ann"));
        Refresh(bob, Entry);
    }

    [Fact]
    public void ServerListShowsRegisteredServersAndStaysEmptyWithout()
    {
        using GameProcess master = GameProcess.MasterServer(), bob = GameProcess.Named("Bob");
        // The 2.5 s wait shows the refreshing text still up, and a further 0.7 s shows it gone.
        // Together they bound how long a refresh takes.
        bob.Send("click RefreshServersButton", "wait 2.5");
        Assert.Contains("RefreshingText: Refreshing", bob.Show());
        bob.Send("wait 0.7");
        string screen = bob.Show();
        Assert.DoesNotContain("RefreshingText", screen);
        Assert.DoesNotContain("ServerEntry", screen);
        using GameProcess ann = GameProcess.Host("Ann", "type ServerNameInputField Sky", "click ServerSizeButton", "click ServerSize4");
        Refresh(bob, "GameNameIP: Sky IP: 127.0.0.1:25565");
        // Only the host is connected, so a size of 4 gives 1/4, which is below full and so green.
        Assert.Contains("GameCapacity: 1/4   (green)", bob.Show());
    }

    [Fact]
    public void ClickingAnEntryJoinsAndBothLobbiesListBoth()
    {
        using GameProcess master = GameProcess.MasterServer(), ann = GameProcess.Host("Ann"), bob = GameProcess.Named("Bob");
        Refresh(bob, Entry);
        // Index 0 is the only entry, since only Ann hosts.
        bob.Send("click ServerListPanel/0");
        bob.WaitFor("level: Lobby");
        Lists(bob, "Bob", "Ann", "Bob");
        Lists(ann, "Ann", "Ann", "Bob");
    }

    [Fact]
    public void TypedIPJoinsAndATakenNameGetsANumber()
    {
        using GameProcess master = GameProcess.MasterServer(), ann = GameProcess.Host("Ann"), bob = GameProcess.Joined("Bob"), bob2 = GameProcess.Joined("Bob");
        // Both joiners ask for Bob; the second is renamed, and all three rows must appear on every
        // screen.
        Lists(bob2, "Bob(2)", "Ann", "Bob", "Bob(2)");
        Lists(ann, "Ann", "Ann", "Bob", "Bob(2)");
    }

    [Fact]
    public void ConnectionTestShowsTheProbeResultAgainOnRetest()
    {
        const string result = "TestConnectionText: Public IP address but server not initialized";
        using GameProcess game = GameProcess.Game();
        game.Send("click DirectConnectionButton");
        game.WaitFor(result);
        // The testing text is passed over quickly, so the retest click is handed to the wait
        // itself rather than sent first.
        game.WaitFor("TestConnectionText: Testing Connection...", 10, "click RetestConnectionButton");
        game.WaitFor(result);
    }

    [Fact]
    public void KickButtonsOnlyOnTheServerForOthersAndStartOnlyThere()
    {
        using GameProcess master = GameProcess.MasterServer(), ann = GameProcess.Host("Ann"), bob = GameProcess.Joined("Bob");
        string screen = Lists(ann, "Ann", "Ann", "Bob");
        // The host's own ping is 0 ms. A KickButton follows only Bob's row, not Ann's, and
        // StartButton comes after the last row.
        Assert.Matches(@"<b>Ann</b>\n *PingText: 0 ms   <color='lime'>0 ms</color>\n *PlayerRow\(Clone\)\n *NameText: Bob\n *PingText: \d+ ms   <color='lime'>\d+ ms</color>\n *\[KickButton\]\n *\[StartButton\]", screen);
        screen = Lists(bob, "Bob", "Ann", "Bob");
        Assert.DoesNotContain("[KickButton]", screen);
        Assert.DoesNotContain("[StartButton]", screen);
        Assert.Contains("[DisconnectButton]", screen);
    }

    [Fact]
    public void KickSendsOnlyThatClientBackToTheStartMenu()
    {
        using GameProcess master = GameProcess.MasterServer(), ann = GameProcess.Host("Ann"), bob = GameProcess.Joined("Bob"), bob2 = GameProcess.Joined("Bob");
        // Rows are Ann, Bob, Bob(2), so index 2 is only right once Bob(2) is listed on the host.
        ann.WaitFor("NameText: Bob(2)");
        ann.Send("click PlayerListPanel/2/KickButton");
        bob2.WaitFor("level: StartMenu");
        Lists(ann, "Ann", "Ann", "Bob");
        Lists(bob, "Bob", "Ann", "Bob");
    }

    [Fact]
    public void ClientDisconnectLeavesTheListsAndServerDisconnectEndsAll()
    {
        using GameProcess master = GameProcess.MasterServer(), ann = GameProcess.Host("Ann"), bob = GameProcess.Joined("Bob");
        bob.Send("click DisconnectButton");
        // The start menu is recognised by the name line it shows.
        bob.WaitFor("PlayerNameText: Player Name: Bob");
        Lists(ann, "Ann", "Ann");
        bob.Send("click DirectConnectionButton", "click ConfirmConnectButton");
        bob.WaitFor("level: Lobby");
        ann.Send("click DisconnectButton");
        ann.WaitFor("PlayerNameText: Player Name: Ann");
        bob.WaitFor("PlayerNameText: Player Name: Bob");
        // A 3.2 s wait outlasts the refresh measured above. An empty list then shows the host was
        // dropped from the master server.
        bob.Send("click RefreshServersButton", "wait 3.2");
        Assert.DoesNotContain("ServerEntry", bob.Show());
    }

    [Fact]
    public void StartTakesEveryoneToTheGameWithTheHostsSettings()
    {
        using GameProcess master = GameProcess.MasterServer(), bob = GameProcess.Named("Bob"),
            ann = GameProcess.Host("Ann", "set BotSizeSlider 2", "set PickupSizeSlider 3", "set DeathTimeSlider 2", "click AutoRespawnButton");
        bob.Send("click DirectConnectionButton", "type IPInputField 127.0.0.1", "click ConfirmConnectButton");
        bob.WaitFor("level: Lobby");
        ann.WaitFor("NameText: Bob");
        ann.Send("click StartButton");
        bob.WaitFor("level: Game");
        ann.WaitFor("NameText: Bob");
        string screen = bob.Show();
        // The counts must match the host's slider values of 2 bots and 3 pickups, seen from the
        // client's side.
        Assert.Equal(2, Regex.Matches(screen, @"\nBot\(Clone\) at").Count);
        Assert.Equal(3, Regex.Matches(screen, @"\nHealthPickup\(Clone\) at").Count);
        for (int shot = 0; shot < 2; shot++)
        {
            // Captures the coordinates of the blimp whose indented children include NameText: Bob.
            // Child lines in between are skipped by the repeated group.
            string at = Regex.Match(ann.Show(), @"PlayerBlimp\(Clone\) at \(([^)]*)\)(\n  .*)*\n    NameText: Bob").Groups[1].Value;
            // Each round fires a charged shot and moves the cannonball onto Bob. Commas are
            // dropped so "1, 2, 3" becomes "1 2 3" for the move command. Two hits are used to kill
            // him.
            ann.Send("axis Charge 1", "axis Fire 1", "wait 0.1", "axis Fire 0", "axis Charge 0", "move CannonBall(Clone) " + at.Replace(",", ""), "wait 1.2");
        }
        bob.WaitFor("DeathTimeText: Respawning in...");
        // InvariantCulture makes "1.5" parse with a dot on any machine locale.
        float left = float.Parse(Regex.Match(bob.Show(), @"Respawning in...\s+([\d.]+)").Groups[1].Value, CultureInfo.InvariantCulture);
        // The death time was set to 2, and some of it has already passed by the time the screen is
        // read.
        Assert.InRange(left, 0.5f, 2f);
        bob.WaitFor("[RespawnButton]");
    }

    /// <summary>
    /// The GameObject is made inactive before the component is added, so Unity does not run its
    /// Awake and the test can set fields first.
    /// </summary>
    static T Part<T>() where T : Component
    {
        GameObject go = new GameObject(typeof(T).Name);
        go.SetActive(false);
        return go.AddComponent<T>();
    }

    [Fact]
    public void RepeatedNameGetsTheNextNumber()
    {
        List<PlayerInfo> list = new List<PlayerInfo> { new PlayerInfo { name = "Ann" }, new PlayerInfo { name = "Bob" } };
        // The same list is used in both rounds. Bob(3) is only expected if the first round's
        // player was added to the list.
        foreach (string expected in new[] { "Bob(2)", "Bob(3)" })
        {
            GameManager game = Part<GameManager>();
            game.PlayerList = list;
            game.PlayerInfo = new PlayerInfo();
            game.PlayerName = "Bob";
            game.InitializePlayer();
            Assert.Equal(expected, game.PlayerName);
        }
    }

    [Fact]
    public void FullServerCapacityIsRedOtherwiseGreen()
    {
        UIHost host = Part<UIHost>();
        host.gameNameIP = Part<Text>();
        host.gameCapacity = Part<Text>();
        host.SetHostData(new HostData { gameName = "Sky", ip = new[] { "127.0.0.1" }, port = 25565, connectedPlayers = 2, playerLimit = 2 });
        Assert.Equal(("2/2", Color.red), (host.gameCapacity.text, host.gameCapacity.color));
        host.SetHostData(new HostData { gameName = "Sky", ip = new[] { "127.0.0.1" }, port = 25565, connectedPlayers = 1, playerLimit = 2 });
        Assert.Equal(("1/2", Color.green), (host.gameCapacity.text, host.gameCapacity.color));
    }

    [Fact]
    public void EmptyIPDoesNotConnect()
    {
        // An empty IP must leave the network peer disconnected rather than try a connection.
        Part<ServerManager>().DirectConnect(string.Empty);
        Assert.Equal(NetworkPeerType.Disconnected, Network.peerType);
    }

    [Fact]
    public void PingColoursByLatency()
    {
        UIPlayer row = Part<UIPlayer>();
        row.pingText = Part<Text>();
        // Pairs sit on each side of the 100 and 150 limits, and a negative ping shows error.
        foreach ((int ping, string text) in new[] { (0, "<color='lime'>0 ms</color>"), (99, "<color='lime'>99 ms</color>"),
            (100, "<color='yellow'>100 ms</color>"), (149, "<color='yellow'>149 ms</color>"),
            (150, "<color='red'>150 ms</color>"), (-1, "<color='red'>error</color>") })
        {
            row.SetPingText(ping);
            Assert.Equal(text, row.pingText.text);
        }
    }
}
