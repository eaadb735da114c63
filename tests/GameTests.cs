// Jobs of the game level as a user runs them, and the rules they rest on, in-process.
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;
using UnityStandardAssets.Water;
using Xunit;

public class GameTests
{
    /// <summary>
    /// Matches any of the four places with x and z at plus or minus 1000 and height 600, since each
    /// minus sign is optional and the dots and parentheses are escaped.
    /// </summary>
    const string SpawnPoint = @"PlayerBlimp\(Clone\) at \(-?1000\.0, 600\.0, -?1000\.0\)";

    /// <summary>
    /// Hosts with the given lobby settings and then starts the round, so callers get a process that
    /// is already in the Game level.
    /// </summary>
    static GameProcess Play(string name, params string[] settings)
    {
        GameProcess g = GameProcess.Host(name, settings);
        Start(g);
        return g;
    }

    /// <summary>
    /// Callers with joiners first wait until the host's lobby shows them, then have each joiner
    /// wait for the Game level itself.
    /// </summary>
    static void Start(GameProcess host)
    {
        host.Send("click StartButton");
        host.WaitFor("level: Game");
    }

    /// <summary>The place shown after the text, as in "Bot(Clone) at (1.0, 2.0, 3.0)".</summary>
    static Vector3 At(string screen, string text)
    {
        // Only the first match counts; the last group runs up to the closing parenthesis, and the
        // invariant culture makes "-1000.0" parse to -1000 even where the machine's culture writes
        // decimal commas.
        Match m = Regex.Match(screen, Regex.Escape(text) + @" \((\S+), (\S+), ([^)]+)\)");
        Assert.True(m.Success, "no '" + text + "' in\n" + screen);
        float[] f = Enumerable.Range(1, 3).Select(i => float.Parse(m.Groups[i].Value, CultureInfo.InvariantCulture)).ToArray();
        return new Vector3(f[0], f[1], f[2]);
    }

    /// <summary>The blimp's lines: the own one carries no name tag.</summary>
    static string Blimp(string screen, string tag)
    {
        // Splitting at each newline followed by a non-blank character makes every block one
        // unindented line plus its indented lines, so a tag is looked for only inside its own
        // blimp's block; First throws if no block fits.
        return Regex.Split(screen, @"\n(?=\S)").First(b => b.StartsWith("PlayerBlimp") && (tag == null ? !b.Contains("NameText") : b.Contains("NameText: " + tag)));
    }

    /// <summary>A scoreboard row as "kills/deaths/score", or null.</summary>
    static string Row(string screen, string name)
    {
        // The name goes into the pattern unescaped; \b keeps Ann from matching Anna, the dot stops
        // at the end of the name line, and the three counters must follow on the next lines in
        // this order, each possibly indented, giving for example "1/0/100".
        Match m = Regex.Match(screen, "NameText: " + name + @"\b.*\n\s*KillsText: (\d+)\n\s*DeathsText: (\d+)\n\s*ScoreValueText: (\d+)");
        return m.Success ? m.Groups[1] + "/" + m.Groups[2] + "/" + m.Groups[3] : null;
    }

    static float Fuel(string screen)
    {
        // With no booster slider on screen the group is empty, so float.Parse throws instead of
        // returning a value.
        return float.Parse(Regex.Match(screen, @"Booster Slider: (\S+) of").Groups[1].Value, CultureInfo.InvariantCulture);
    }

    /// <summary>The bot's first shot comes from afar and times out in flight; then, standing still 45 away, it hits twice.</summary>
    static void KilledByBot(GameProcess g)
    {
        // Both blimps sit at height 600 on the z axis, the bot 700 ahead; the wait for health 50
        // assumes full health at the start, so the two hits must take 50 in all.
        g.Send("move PlayerBlimp(Clone) 0 600 0", "move Bot(Clone) 0 600 700");
        g.WaitFor("Missile(Clone) at");
        g.Send("move Bot(Clone) 0 600 45");
        g.WaitFor("HealthSlider: 50 of 0..100");
    }

    static FieldInfo Field(System.Type t, string name)
    {
        // Searches the type and then each base type in turn, static or instance, public or not; a
        // name found nowhere ends with t null and a NullReferenceException.
        return t.GetField(name, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic) ?? Field(t.BaseType, name);
    }

    /// <summary>
    /// Looks the field up from the object's runtime type, so fields declared on a base class are
    /// reached too.
    /// </summary>
    static void Set(object o, string name, object value) { Field(o.GetType(), name).SetValue(o, value); }

    static object Call(object o, string name)
    {
        // Finds only non-public instance methods, passes no arguments and returns the boxed
        // result, or null for a void method; a public or missing method makes GetMethod return
        // null and the Invoke throw.
        return o.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(o, null);
    }

    /// <summary>
    /// Holding Scoreboard and waiting for the ping row makes sure the board is drawn before the
    /// screen is read; the two bots and two pickups follow from the two sliders set to 2.
    /// </summary>
    [Fact]
    public void TheHostSpawnsAtASpawnPointWithItsBotsPickupsAndScoreboard()
    {
        using (GameProcess g = Play("Ann", "set BotSizeSlider 2", "set PickupSizeSlider 2"))
        {
            g.Send("hold Scoreboard");
            g.WaitFor("PingText: 0 ms");
            string s = g.Show();
            Assert.Matches(SpawnPoint, s);
            Assert.Equal(2, Regex.Matches(s, @"Bot\(Clone\) at").Count);
            Assert.Equal(2, Regex.Matches(s, @"HealthPickup\(Clone\) at").Count);
            Assert.Equal("0/0/0", Row(s, "Ann"));
        }
    }

    /// <summary>
    /// Every axis is held for one second, and forward (z), lift (y) and turn (x) must each move the
    /// blimp; a second of boost leaves about 4 fuel, and a second at rest then adds back about
    /// 0.25, a quarter of the drain rate.
    /// </summary>
    [Fact]
    public void AxesPushTurnAndLiftTheBlimpAndBoostSpendsFuelThatRefills()
    {
        using (GameProcess g = Play("Ann"))
        {
            Vector3 a = At(g.Show(), "PlayerBlimp(Clone) at");
            g.Send("axis Vertical 1", "axis Up/Down 1", "axis Horizontal 1", "axis Boost 1", "wait 1",
                "axis Vertical 0", "axis Up/Down 0", "axis Horizontal 0", "axis Boost 0");
            string s = g.Show();
            Vector3 b = At(s, "PlayerBlimp(Clone) at");
            Assert.True(b.z > a.z + 20 && b.y > a.y + 5 && b.x > a.x + 1, a + " to " + b);
            float fuel = Fuel(s);
            Assert.InRange(fuel, 3.8f, 4.2f);
            g.Send("wait 1");
            Assert.InRange(Fuel(g.Show()), fuel + 0.2f, fuel + 0.3f);
        }
    }

    [Fact]
    public void LookTurnsTheCameraRigAndTheCannonAndZoomMovesTheCamera()
    {
        using (GameProcess g = Play("Ann"))
        {
            string s = g.Show();
            Vector3 p = At(s, "PlayerBlimp(Clone) at");
            // At the start the camera sits 10 above and 90 behind the blimp on z.
            Assert.True(At(s, "Main Camera at") - p == new Vector3(0, 10, -90), s);
            // Looking for 0.9 seconds swings the rig so the camera ends about 90 out on the
            // blimp's negative x side, while the charged path points the other way along positive
            // x, which shows the cannon turns with the rig.
            g.Send("axis LookHorizontal 1", "wait 0.9", "axis LookHorizontal 0", "axis Charge 1");
            g.WaitFor("path to");
            s = g.Show();
            Vector3 camera = At(s, "Main Camera at") - p, path = At(s, "path to") - p;
            Assert.True(camera.x < -85 && System.Math.Abs(camera.z) < 15, camera.ToString());
            Assert.True(path.x > 80 && System.Math.Abs(path.z) < 15, path.ToString());
            // Half a second of zoom brings the camera from about 90 to about 30 out along x.
            g.Send("axis Charge 0", "axis Zoom 1", "wait 0.5", "axis Zoom 0");
            camera = At(g.Show(), "Main Camera at") - p;
            Assert.True(camera.x > -31 && camera.x < -29, camera.ToString());
        }
    }

    /// <summary>
    /// Holding Fire keeps shooting until the magazine of 5 is empty, releasing both axes lets the
    /// cannon refill to 5 by itself, and after one more shot the Reload key must refill it within
    /// 1.5 seconds.
    /// </summary>
    [Fact]
    public void ChargeDrawsThePathFireShootsAndTheCannonReloadsByItselfOrByKey()
    {
        using (GameProcess g = Play("Ann"))
        {
            g.Send("axis Charge 1");
            g.WaitFor("path to");
            g.Send("axis Fire 1");
            g.WaitFor("BulletCount: Ammo : 4");
            g.Send("wait 0.5");
            string s = g.Show();
            Assert.Contains("BulletCount: Ammo : 4", s);
            Assert.Contains("CannonBall(Clone) at", s);
            Assert.Contains("ShotSmoke(Clone) at", s);
            g.WaitFor("BulletCount: Ammo : 0");
            g.Send("axis Fire 0", "axis Charge 0");
            g.WaitFor("BulletCount: Ammo : 5");
            g.Send("axis Charge 1", "axis Fire 1");
            g.WaitFor("BulletCount: Ammo : 4");
            g.Send("axis Fire 0", "axis Charge 0", "press Reload");
            g.WaitFor("BulletCount: Ammo : 5", 1.5f);
            // Two seconds after Charge is released, the smoke and the drawn path must both be
            // gone.
            g.Send("wait 2");
            s = g.Show();
            Assert.DoesNotContain("ShotSmoke", s);
            Assert.DoesNotContain("path to", s);
        }
    }

    /// <summary>
    /// Ann waits to see Bob in the lobby before starting, so that Bob is carried into the Game
    /// level, and then waits for his name again there.
    /// </summary>
    [Fact]
    public void CannonballsKillAnotherPlayerAndBothScoreboardsCountIt()
    {
        using (GameProcess ann = GameProcess.Host("Ann", "set DeathTimeSlider 1"))
        using (GameProcess bob = GameProcess.Joined("Bob"))
        {
            ann.WaitFor("NameText: Bob");
            Start(ann);
            bob.WaitFor("level: Game");
            ann.WaitFor("NameText: Bob");
            // All four of Bob's spawn points, children 0 to 3 of SpawnManager, are moved to (0,
            // 600, 0), so where he respawns is known.
            for (int i = 0; i < 4; i++) bob.Send("move SpawnManager/" + i + " 0 600 0");
            // The target is 100 ahead and 10 below Ann's own blimp; the wait that follows relies
            // on the screen printing positions the way Vector3.ToString does.
            Vector3 a = At(Blimp(ann.Show(), null), "PlayerBlimp(Clone) at"), target = a + new Vector3(0, -10, 100);
            bob.Send("move PlayerBlimp(Clone) " + target.x + " " + target.y + " " + target.z);
            ann.WaitFor("PlayerBlimp(Clone) at " + target);
            ann.Send("axis Charge 1", "wait 0.3", "axis Fire 1");
            ann.WaitFor("HealthLabel: 50 of 0..100");
            ann.WaitFor("Explosion(Clone) at");
            ann.WaitFor("ScoreText: You killed Bob");
            bob.WaitFor("ScoreText: You were killed by Ann");
            ann.Send("axis Fire 0", "axis Charge 0", "hold Scoreboard");
            bob.Send("hold Scoreboard");
            foreach (GameProcess g in new[] { ann, bob })
            {
                // A kill is worth 100 score, and both screens must agree on one kill for Ann and
                // one death for Bob.
                g.WaitFor("ScoreValueText: 100");
                string s = g.Show();
                Assert.Equal("1/0/100", Row(s, "Ann"));
                Assert.Equal("0/1/0", Row(s, "Bob"));
            }
            // Auto respawn: Bob respawns once, on his own spawn point, and not again for each peer.
            bob.WaitFor("HealthSlider: 100 of 0..100");
            // The half second lets a second respawn show if one happened, and an exact (0, 600, 0)
            // also rules out the 50 to 100 offset that Spawn uses when every point is taken.
            bob.Send("wait 0.5");
            Vector3 respawned = At(Blimp(bob.Show(), null), "PlayerBlimp(Clone) at");
            Assert.True(respawned == new Vector3(0, 600, 0), respawned.ToString());
        }
    }

    /// <summary>
    /// After Ann dies and comes back, she moves to the origin and starts charging before the bot is
    /// put 80 ahead and 10 below, then fires; 0.3 seconds later the bot must be gone, and it must
    /// return within 12 seconds.
    /// </summary>
    [Fact]
    public void BotsShootTheHostDeadAndComeBackAfterTheirTimerWhenShot()
    {
        using (GameProcess g = Play("Ann", "set BotSizeSlider 1", "set DeathTimeSlider 1"))
        {
            KilledByBot(g);
            g.WaitFor("ScoreText: You were killed by a bot");
            g.WaitFor("HealthSlider: 100 of 0..100");
            g.Send("move PlayerBlimp(Clone) 0 600 0", "axis Charge 1", "wait 0.1", "move Bot(Clone) 0 590 80", "axis Fire 1");
            g.WaitFor("BulletCount: Ammo : 4");
            g.Send("axis Fire 0", "axis Charge 0", "wait 0.3");
            Assert.DoesNotContain("Bot(Clone) at", g.Show());
            g.WaitFor("Bot(Clone) at", 12);
        }
    }

    /// <summary>
    /// Clicking AutoRespawnButton in the lobby turns auto respawn off, so after the countdown a
    /// button waits, the cursor is freed and the player's own blimp is gone until the button is
    /// clicked.
    /// </summary>
    [Fact]
    public void DeathCountsDownAndWithoutAutoRespawnTheButtonRespawnsWithFullHealth()
    {
        using (GameProcess g = Play("Ann", "set BotSizeSlider 1", "set DeathTimeSlider 1", "click AutoRespawnButton"))
        {
            KilledByBot(g);
            g.WaitFor("DeathTimeText: Respawning in...");
            g.WaitFor("[RespawnButton]");
            string s = g.Show();
            Assert.Contains("cursor: None, visible", s);
            Assert.DoesNotContain("Respawning in", s);
            Assert.DoesNotContain("PlayerBlimp(Clone) at", s);
            g.Send("click RespawnButton");
            g.WaitFor("HealthSlider: 100 of 0..100");
            s = g.Show();
            Assert.Matches(SpawnPoint, s);
            Assert.Contains("cursor: Locked, hidden", s);
            Assert.DoesNotContain("[RespawnButton]", s);
        }
        // Both die by the bot's missiles; Bob's respawn leaves Ann waiting with her button and no controls.
        using (GameProcess ann = GameProcess.Host("Ann", "set BotSizeSlider 1", "set DeathTimeSlider 1", "click AutoRespawnButton"))
        using (GameProcess bob = GameProcess.Joined("Bob"))
        {
            ann.WaitFor("NameText: Bob");
            Start(ann);
            bob.WaitFor("level: Game");
            // Bob parks at the origin, where KilledByBot puts Ann, so that the bot's missiles
            // reach both of them.
            bob.Send("move PlayerBlimp(Clone) 0 600 0");
            ann.WaitFor("PlayerBlimp(Clone) at (0.0, 600.0, 0.0)");
            KilledByBot(ann);
            ann.WaitFor("[RespawnButton]");
            bob.WaitFor("[RespawnButton]");
            bob.Send("click RespawnButton");
            ann.WaitFor("PlayerBlimp(Clone) at");
            // Ann, still dead, tries to charge and fire; no cannonball and her button still
            // showing prove that Bob's respawn did not give her back her controls.
            ann.Send("axis Charge 1", "wait 0.3", "axis Fire 1", "wait 0.3");
            string s = ann.Show();
            Assert.Contains("[RespawnButton]", s);
            Assert.Contains("cursor: None, visible", s);
            Assert.DoesNotContain("CannonBall(Clone)", s);
        }
    }

    /// <summary>
    /// There is one bot and one pickup; the bot is moved onto the blimp and away five times, then
    /// far off, and the test relies on that leaving 75 health, so the pickup's 20 makes 95.
    /// </summary>
    [Fact]
    public void APickupHeals20AndComesBackElsewhereAfterFiveSeconds()
    {
        using (GameProcess g = Play("Ann", "set BotSizeSlider 1", "set PickupSizeSlider 1"))
        {
            g.Send("move PlayerBlimp(Clone) 0 600 0");
            for (int i = 0; i < 5; i++) g.Send("move Bot(Clone) 0 600 0", "move Bot(Clone) 0 300 0");
            g.Send("move Bot(Clone) 1500 300 1500");
            g.WaitFor("HealthSlider: 75 of 0..100");
            g.Send("move HealthPickup(Clone) 0 600 0");
            g.WaitFor("HealthSlider: 95 of 0..100");
            Assert.DoesNotContain("HealthPickup(Clone) at", g.Show());
            // The pickup must be back within 7 seconds, and somewhere other than the place where
            // it was taken.
            g.WaitFor("HealthPickup(Clone) at", 7);
            Assert.True(At(g.Show(), "HealthPickup(Clone) at") != new Vector3(0, 600, 0));
        }
    }

    /// <summary>
    /// At z 1870 with forward held the blimp is out of bounds; back at the origin, the warning must
    /// be gone a tenth of a second later.
    /// </summary>
    [Fact]
    public void LeavingThePlayAreaShowsTheWarningAndComingBackHidesIt()
    {
        using (GameProcess g = Play("Ann"))
        {
            g.Send("move PlayerBlimp(Clone) 0 600 1870", "axis Vertical 1");
            g.WaitFor("OutOfBoundsWarning: Out of bounds! Turn back");
            g.Send("axis Vertical 0", "move PlayerBlimp(Clone) 0 600 0", "wait 0.1");
            Assert.DoesNotContain("Out of bounds", g.Show());
        }
    }

    /// <summary>
    /// Menu frees the cursor and shows DisconnectButton, OptionButton swaps that menu for the
    /// options, and a second Menu press closes the options and locks the cursor again; the
    /// scoreboard shows only while its key is held.
    /// </summary>
    [Fact]
    public void MenuKeyTogglesTheGameMenuScoreboardKeyShowsPingsAndDisconnectLeaves()
    {
        using (GameProcess g = Play("Ann"))
        {
            g.Send("press Menu");
            g.WaitFor("[DisconnectButton]");
            Assert.Contains("cursor: None, visible", g.Show());
            g.Send("click OptionButton");
            g.WaitFor("[FullscreenButton]");
            Assert.DoesNotContain("[DisconnectButton]", g.Show());
            g.Send("press Menu");
            string s = g.Show();
            Assert.DoesNotContain("[FullscreenButton]", s);
            Assert.Contains("cursor: Locked, hidden", s);
            g.Send("hold Scoreboard");
            g.WaitFor("PingText: 0 ms");
            g.Send("release Scoreboard", "wait 0.1");
            Assert.DoesNotContain("PingText", g.Show());
            g.Send("press Menu", "click DisconnectButton");
            g.WaitFor("level: StartMenu");
        }
    }

    /// <summary>
    /// Cid joins after the game has started, so he waits for the Game level rather than the lobby;
    /// every screen must list all three names, and after Cid's process quits, Ann and Bob must drop
    /// his row and blimp within a second.
    /// </summary>
    [Fact]
    public void ALateJoinerGetsTheGameScoreboardAndNameTagsAndLeavingDropsIt()
    {
        using (GameProcess ann = GameProcess.Host("Ann"))
        using (GameProcess bob = GameProcess.Joined("Bob"))
        {
            ann.WaitFor("NameText: Bob");
            Start(ann);
            bob.WaitFor("level: Game");
            using (GameProcess cid = GameProcess.Joined("Cid", "Game"))
            {
                cid.WaitFor("NameText: Ann");
                cid.WaitFor("NameText: Bob");
                ann.WaitFor("NameText: Cid");
                bob.WaitFor("NameText: Cid");
                foreach (GameProcess g in new[] { ann, cid })
                {
                    g.Send("hold Scoreboard");
                    g.WaitFor("PingText");
                    string s = g.Show();
                    Assert.True(new[] { "Ann", "Bob", "Cid" }.All(n => Row(s, n) == "0/0/0"), s);
                }
            }
            foreach (GameProcess g in new[] { ann, bob })
            {
                g.Send("hold Scoreboard", "wait 1");
                string s = g.Show();
                Assert.DoesNotContain("Cid", s);
                Assert.Equal(2, Regex.Matches(s, @"PlayerBlimp\(Clone\) at").Count);
                Assert.Equal("0/0/0", Row(s, "Bob"));
            }
        }
    }

    /// <summary>
    /// Runs in-process: the parent water object has the reflection and base while its child tile
    /// renders, and the lone object has all four itself; after one step each reflection and base
    /// must know which tile was drawn and that Camera.main drew it.
    /// </summary>
    [Fact]
    public void EachWaterTileRenderReachesTheReflectionAndWaterBaseOnItsParentOrItself()
    {
        Engine.paced = false;
        GameObject camera = new GameObject("WaterCamera") { tag = "MainCamera" };
        camera.AddComponent<Camera>();
        GameObject water = new GameObject("WaterTest"), tile = new GameObject("WaterTestTile"), lone = new GameObject("LoneTile");
        tile.transform.SetParent(water.transform);
        foreach (GameObject go in new[] { water, lone })
        {
            go.AddComponent<PlanarReflection>();
            go.AddComponent<WaterBase>();
        }
        foreach (GameObject go in new[] { tile, lone })
        {
            go.AddComponent<WaterTile>();
            go.AddComponent<MeshRenderer>();
        }
        Engine.Step();
        foreach (GameObject go in new[] { water, lone })
        {
            Transform drawn = go == water ? tile.transform : lone.transform;
            Assert.Same(drawn, go.GetComponent<PlanarReflection>().renderedTile);
            Assert.Same(drawn, go.GetComponent<WaterBase>().renderedTile);
            Assert.Same(Camera.main, go.GetComponent<PlanarReflection>().renderingCamera);
            Assert.Same(Camera.main, go.GetComponent<WaterBase>().renderingCamera);
        }
        foreach (GameObject go in new[] { camera, water, lone }) go.SetActive(false);
    }

    /// <summary>
    /// Two points far out, 1000 apart, each tagged Player with a disabled collider, stand for free
    /// points; 40 spawns must use both, which shows the pick does not follow a fixed order.
    /// </summary>
    [Fact]
    public void SpawnTakesAPointFreeOfPlayersInAnyOrderElseGoes50To100OffARandomOneOnEachAxis()
    {
        GameObject root = new GameObject("SpawnTest");
        SpawnManager manager = root.AddComponent<SpawnManager>();
        // mInstance is static, so this assignment replaces whatever manager an earlier run left
        // there.
        Field(typeof(SpawnManager), "mInstance").SetValue(null, manager);
        Vector3[] points = { new Vector3(1e5f, 1e5f, 1e5f), new Vector3(1e5f + 1000, 1e5f, 1e5f) };
        manager.mSpawnPoints = points.Select(p =>
        {
            GameObject go = new GameObject("SpawnTestPoint") { tag = "Player" };
            go.transform.SetParent(root.transform);
            go.transform.position = p;
            go.AddComponent<SphereCollider>().enabled = false;
            return go.AddComponent<SpawnPoint>();
        }).ToArray();
        Assert.Equal(2, Enumerable.Range(0, 40).Select(i => manager.Spawn()).Distinct().Count());
        // A wall on point 1 does not count as taking it, while enabling point 0's collider does,
        // so ten spawns in a row must give exactly point 1.
        GameObject wall = new GameObject("SpawnTestWall") { tag = "Wall" };
        wall.transform.SetParent(root.transform);
        wall.transform.position = points[1];
        wall.AddComponent<BoxCollider>();
        manager.mSpawnPoints[0].GetComponent<SphereCollider>().enabled = true;
        for (int i = 0; i < 10; i++) Assert.True(manager.Spawn() == points[1]);
        manager.mSpawnPoints[1].GetComponent<SphereCollider>().enabled = true;
        int[] used = new int[2];
        for (int i = 0; i < 40; i++)
        {
            Vector3 spawn = manager.Spawn();
            // Offsets of at most 100 per axis lie within about 173 of their point, far under half
            // the 1000 gap, so the nearer point is the one that was used.
            int near = (spawn - points[0]).magnitude < (spawn - points[1]).magnitude ? 0 : 1;
            used[near]++;
            Vector3 d = spawn - points[near];
            Assert.All(new[] { d.x, d.y, d.z }, v => Assert.InRange(System.Math.Abs(v), 50f, 100f));
        }
        Assert.All(used, n => Assert.True(n > 0));
        root.SetActive(false);
    }

    /// <summary>
    /// One unit of fuel must last exactly 50 Boost calls, so each call drains 0.02, and those calls
    /// give about 2000 speed on z; with no fuel, a call changes nothing.
    /// </summary>
    [Fact]
    public void BoostPushesWhileFuelLastsDrainsOneASecondAndRefillsAQuarterAsFastUpToFive()
    {
        Slider fuel = new GameObject("Booster Slider").AddComponent<Slider>();
        fuel.maxValue = 5;
        fuel.value = 1;
        GameObject ship = new GameObject("BoostTest");
        Rigidbody body = ship.AddComponent<Rigidbody>();
        BlimpMotor motor = ship.AddComponent<BlimpMotor>();
        ship.SetActive(true);
        for (int i = 0; i < 50; i++) motor.Boost(1);
        Assert.InRange(fuel.value, 0f, 0.001f);
        Assert.InRange(body.velocity.z, 1999f, 2001f);
        fuel.value = 0;
        Vector3 before = body.velocity;
        motor.Boost(1);
        Assert.True(body.velocity == before);
        // 200 idle calls add back 1, so each adds 0.005, a quarter of the drain; from 4.999, two
        // calls must stop at exactly 5.
        for (int i = 0; i < 200; i++) motor.Boost(0);
        Assert.InRange(fuel.value, 0.99f, 1.01f);
        fuel.value = 4.999f;
        motor.Boost(0);
        motor.Boost(0);
        Assert.Equal(5f, fuel.value);
        fuel.gameObject.SetActive(false);
        ship.SetActive(false);
    }

    /// <summary>
    /// The first Charge call already reports 1 second and 150 more stop at 3; releasing resets it
    /// to 0, and with no ammo, Charge does not start.
    /// </summary>
    [Fact]
    public void ChargeHoldsBetweenOneAndThreeSecondsAndAnEmptyCannonReloadsItself()
    {
        Engine.paced = false;
        Text count = new GameObject("BulletCount").AddComponent<Text>();
        GameObject ship = new GameObject("WeaponTest");
        ship.AddComponent<LineRenderer>();
        ship.AddComponent<TrajectoryLineRenderer>().mSteps = 3;
        ship.AddComponent<NetworkView>();
        WeaponController weapon = ship.AddComponent<WeaponController>();
        weapon.mCannonShotSpot = ship.transform;
        ship.SetActive(true);
        weapon.Charge(1);
        Assert.Equal(1f, weapon.ChargeTime);
        for (int i = 0; i < 150; i++) weapon.Charge(1);
        Assert.Equal(3f, weapon.ChargeTime);
        weapon.Charge(0);
        Assert.Equal(0f, weapon.ChargeTime);
        weapon.mAmmoCount = 0;
        weapon.Charge(1);
        Assert.False(weapon.IsCharging);
        weapon.Fire(1);
        // An empty cannon must refill to 5 and update the counter text after more than 95 but at
        // most 105 steps.
        for (int i = 0; i < 95; i++) Engine.Step();
        Assert.Equal(0, weapon.mAmmoCount);
        for (int i = 0; i < 10; i++) Engine.Step();
        Assert.Equal(5, weapon.mAmmoCount);
        Assert.Equal("Ammo : 5", count.text);
        count.gameObject.SetActive(false);
        ship.SetActive(false);
    }

    /// <summary>
    /// Each case is target x, target y and expected range, with the bot at height 1000; in these
    /// cases the range is the x distance less the drop, clamped, so 100 level gives 100, 50 lower
    /// gives 50, 300 lower gives 0 and 5000 is cut to 1000; the speed is the square root of range
    /// times 9.81, about 31.3 for 100, and equal x and y parts mean 45 degrees.
    /// </summary>
    [Fact]
    public void BotShootsAt45DegreesWithItsRangeClampedBetweenZeroAndShotRange()
    {
        AIBlimp bot = new GameObject("BallisticTest").AddComponent<AIBlimp>();
        bot.transform.position = new Vector3(0, 1000, 0);
        float[][] cases = { new[] { 100f, 1000, 100 }, new[] { 100f, 950, 50 }, new[] { 100f, 700, 0 }, new[] { 5000f, 1000, 1000 } };
        foreach (float[] c in cases)
        {
            Set(bot, "target", new Vector3(c[0], c[1], 0));
            Vector3 v = (Vector3)Call(bot, "BallisticVel");
            Assert.InRange(v.magnitude, Mathf.Sqrt(c[2] * 9.81f) - 0.01f, Mathf.Sqrt(c[2] * 9.81f) + 0.01f);
            Assert.InRange(v.y - v.x, -0.01f, 0.01f);
        }
        bot.gameObject.SetActive(false);
    }

    [Fact]
    public void BotHeadingChangesWithinMaxHeadingChangeClampedTo0And360()
    {
        // Starting from 10 and from 350, the new heading must stay within 30 either side but
        // inside 0 to 360, so it lies in 0 to 40 or in 320 to 360, and targetRotation.y must match
        // it.
        AIBlimp bot = new GameObject("HeadingTest").AddComponent<AIBlimp>();
        foreach (float start in new[] { 10f, 350f })
        {
            for (int i = 0; i < 50; i++)
            {
                Set(bot, "yRot", start);
                Call(bot, "NewHeadingRoutine");
                float y = (float)Field(typeof(AIBlimp), "yRot").GetValue(bot);
                Assert.InRange(y, System.Math.Max(start - 30, 0), System.Math.Min(start + 30, 360));
                Assert.Equal(y, ((Vector3)Field(typeof(AIBlimp), "targetRotation").GetValue(bot)).y);
            }
        }
        bot.gameObject.SetActive(false);
    }

    [Fact]
    public void APickupComesBackWhereItsOwnerPutsIt()
    {
        // With ownerPlayer set to this Network.player, the pickup counts as its own; after a 0.1
        // second timer and ten steps both copies show again, but only the owned one moves away
        // from the origin.
        Engine.paced = false;
        foreach (bool mine in new[] { true, false })
        {
            GameObject go = new GameObject("PickupTest");
            NetworkView view = go.AddComponent<NetworkView>();
            if (mine) Field(typeof(NetworkView), "ownerPlayer").SetValue(view, Network.player);
            go.AddComponent<MeshRenderer>();
            go.AddComponent<SphereCollider>().isTrigger = true;
            HealthPickup pickup = go.AddComponent<HealthPickup>();
            pickup.respawnTimer = 0.1f;
            pickup.Die();
            for (int i = 0; i < 10; i++) Engine.Step();
            Assert.True(go.GetComponent<MeshRenderer>().enabled);
            Assert.Equal(mine, go.transform.position != Vector3.zero);
            go.SetActive(false);
        }
    }

    [Fact]
    public void HealingStopsAt100AndPassesTheDeadBy()
    {
        GameObject ship = new GameObject("HealTest");
        NetworkView view = ship.AddComponent<NetworkView>();
        Field(typeof(NetworkView), "ownerPlayer").SetValue(view, Network.player);
        Player player = ship.AddComponent<Player>();
        Slider bar = new GameObject("HealTestBar").AddComponent<Slider>();
        bar.maxValue = 100;
        player.mHealthLabel = ship.AddComponent<Slider>();
        player.mHealthLabel.maxValue = 100;
        Set(player, "mNetworkView", view);
        Set(player, "mHealthSlider", bar);
        // Healing 90 by 20 stops at 100 on the value and on both sliders; a dead player at 50 gets
        // nothing.
        player.mCurrentHealth = 90;
        player.AddHealth(20);
        Assert.Equal(100, player.mCurrentHealth);
        Assert.Equal(100f, bar.value);
        Assert.Equal(100f, player.mHealthLabel.value);
        player.mCurrentHealth = 50;
        Set(player, "mIsAlive", false);
        player.AddHealth(20);
        Assert.Equal(50, player.mCurrentHealth);
        bar.gameObject.SetActive(false);
        ship.SetActive(false);
    }
}
