/*
 * The level "Game" and the prefabs that the game spawns in it (Network.Instantiate finds them by name),
 * laid out in code as the editor's scene and prefabs would hold them, with the Inspector values.
 * Blank renderers stand for the art.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityStandardAssets.Water;

public static class GameLevel
{
    /// <summary>
    /// Filled by MakePrefabs. Scenes.StartMenu copies all three into the GameManager, so
    /// Scenes.Setup calls GameLevel.MakePrefabs before any level is registered.
    /// </summary>
    public static GameObject PlayerPrefab, BotPrefab, PickupPrefab;

    /// <summary>A root object with these components, a blank renderer and a sphere collider (none when radius is 0).</summary>
    static GameObject Root(string name, string tag, float radius, params Type[] parts)
    {
        // The new object starts with only its Transform. The listed parts follow it in the given
        // order, so Shell and MakePrefabs can fetch them with GetComponent right after.
        GameObject go = Scenes.Make(name);
        go.tag = tag;
        foreach (Type t in parts) go.AddComponent(t);
        // Every root gets a MeshRenderer. That renderer is what makes Program's screen dump print
        // the object with its position.
        go.AddComponent<MeshRenderer>();
        // A radius of 0 leaves the object without a collider, as for Explosion and ShotSmoke. The
        // shells use 2, the pickup 10 and both blimps 20.
        if (radius > 0f) go.AddComponent<SphereCollider>().radius = radius;
        return go;
    }

    static void Body(GameObject go, float mass, bool gravity, float drag)
    {
        // The blimps pass mass 50 and no gravity, and the shells pass mass 1 with gravity and no
        // drag.
        Rigidbody rb = go.AddComponent<Rigidbody>();
        rb.mass = mass;
        rb.useGravity = gravity;
        rb.drag = drag;
    }

    static Transform Child(string name, Transform parent, Vector3 localPosition)
    {
        // The position is set after parenting, so it is an offset in the parent's space. For
        // example, the cannon's ShotSpot at z 35 moves and turns with the cannon.
        Transform t = Scenes.Make(name, parent).transform;
        t.localPosition = localPosition;
        return t;
    }

    /// <summary>A cannonball or a bot's missile.</summary>
    static GameObject Shell(string name, GameObject explosion)
    {
        GameObject go = Root(name, "Untagged", 2f, typeof(CannonBall), typeof(NetworkView));
        Body(go, 1f, true, 0f);
        // This is set before Engine.MakePrefab, so the shell prefab already holds the explosion
        // prefab. The cannonball and the missile share that one explosion.
        go.GetComponent<CannonBall>().mExplosionPrefab = explosion;
        return Engine.MakePrefab(go);
    }

    public static void MakePrefabs()
    {
        GameObject explosion = Engine.MakePrefab(Root("Explosion", "Untagged", 0f, typeof(SelfDestruct)));
        // Unlike the explosion, the smoke gets a NetworkView; neither of them gets a collider.
        GameObject smoke = Engine.MakePrefab(Root("ShotSmoke", "Untagged", 0f, typeof(SelfDestruct), typeof(NetworkView)));

        GameObject blimp = Root("PlayerBlimp", "Player", 20f, typeof(Player), typeof(BlimpMotor), typeof(WeaponController),
            typeof(LineRenderer), typeof(TrajectoryLineRenderer), typeof(NetworkView), typeof(AudioSource), typeof(ParticleSystem));
        // The bot's playerLayer mask below is built from this layer number, while the bot itself
        // stays on the default layer 0.
        blimp.layer = 8;
        Body(blimp, 50f, false, 0.5f);
        blimp.GetComponent<TrajectoryLineRenderer>().mSteps = 30;
        Player player = blimp.GetComponent<Player>();
        // The rig sits 10 above the blimp's origin. The slot at the rig's origin goes to the
        // Player as mCameraSlot. CameraController.SetCamera looks for a Camera among the rig's
        // children, so a camera put under this slot is the one it zooms.
        Transform rig = Child("CameraRig", blimp.transform, new Vector3(0f, 10f, 0f));
        rig.gameObject.AddComponent<CameraController>();
        player.mCameraSlot = Child("CameraSlot", rig, Vector3.zero);
        WeaponController weapon = blimp.GetComponent<WeaponController>();
        // The cannon hangs 10 below the blimp and has its own MeshRenderer, so the screen dump
        // lists it as a separate object. Its ShotSpot is 35 along the cannon's own forward axis.
        weapon.mCannon = Child("Cannon", blimp.transform, new Vector3(0f, -10f, 0f)).gameObject;
        weapon.mCannon.AddComponent<MeshRenderer>();
        weapon.mCannonShotSpot = Child("ShotSpot", weapon.mCannon.transform, new Vector3(0f, 0f, 35f));
        weapon.mCannonBallPrefab = Shell("CannonBall", explosion);
        weapon.mShotSmokePrefab = smoke;
        weapon.mSoundSource = blimp.GetComponent<AudioSource>();
        Transform nameTag = Child("NameTag", blimp.transform, new Vector3(0f, 35f, 0f));
        nameTag.gameObject.AddComponent<UIObjectLabel>();
        player.mNameText = Scenes.Label("NameText", nameTag, "");
        // With false, the health slider gets no InputField child. It starts full at 100 of 100 and
        // hangs on the blimp itself, not on the HUD canvas.
        player.mHealthLabel = Scenes.MakeSlider("HealthLabel", blimp.transform, 100f, 100f, false);
        PlayerPrefab = Engine.MakePrefab(blimp);

        GameObject bot = Root("Bot", "AI", 20f, typeof(AIBlimp), typeof(NetworkView));
        Body(bot, 50f, false, 0f);
        AIBlimp ai = bot.GetComponent<AIBlimp>();
        ai.missilePrefab = Shell("Missile", explosion);
        ai.shotSpot = Child("ShotSpot", bot.transform, new Vector3(0f, 0f, 30f));
        // 1 << 8 = 256, a layer mask with only layer 8 set, which is the layer given to
        // PlayerBlimp above.
        ai.playerLayer = 1 << 8;
        BotPrefab = Engine.MakePrefab(bot);

        GameObject pickup = Root("HealthPickup", "Untagged", 10f, typeof(HealthPickup), typeof(NetworkView));
        // The pickup's sphere of radius 10 is a trigger, so it reports overlaps without blocking
        // bodies.
        pickup.GetComponent<SphereCollider>().isTrigger = true;
        PickupPrefab = Engine.MakePrefab(pickup);
    }

    public static void Build()
    {
        GameObject cam = Scenes.Make("Main Camera");
        cam.tag = "MainCamera";
        cam.AddComponent<Camera>();
        // The fixed camera sits 1500 up and 2500 back from the centre of the play area. It is
        // tagged MainCamera, the tag Unity's Camera.main looks for.
        cam.transform.position = new Vector3(0f, 1500f, -2500f);

        // Spawn points far from each other and more than the safe radius (300) from the walls.
        Transform spawns = Scenes.Make("SpawnManager").AddComponent<SpawnManager>().transform;
        // For example, the spawn at x = 1000 is 950 from the wall's inner face at x = 1950, and
        // neighbouring spawns are 2000 apart.
        foreach (Vector3 p in new[] { new Vector3(-1000f, 600f, -1000f), new Vector3(1000f, 600f, -1000f),
            new Vector3(-1000f, 600f, 1000f), new Vector3(1000f, 600f, 1000f) })
        {
            Child("SpawnPoint", spawns, p).gameObject.AddComponent<SpawnPoint>();
        }

        // Walls round the play area (bots and pickups come at x, z within 1800), inner faces at 1950.
        Transform walls = Scenes.Make("Walls").transform;
        for (int i = 0; i < 4; i++)
        {
            // The four passes give i = 0 a wall at x = 2000 and i = 1 a wall at x = -2000, both
            // running along z. Then i = 2 gives a wall at z = 2000 and i = 3 one at z = -2000,
            // both running along x.
            float side = i % 2 == 0 ? 2000f : -2000f;
            bool alongZ = i < 2;
            GameObject wall = Child("Wall", walls, alongZ ? new Vector3(side, 1000f, 0f) : new Vector3(0f, 1000f, side)).gameObject;
            wall.tag = "Wall";
            // Each wall is 100 thick, so its inner face is at 2000 - 50 = 1950. At 4100 long it
            // spans ±2050 and closes the corners. At 2400 high around y = 1000 it reaches from
            // -200 to 2200.
            wall.AddComponent<BoxCollider>().size = alongZ ? new Vector3(100f, 2400f, 4100f) : new Vector3(4100f, 2400f, 100f);
        }

        GameObject water = Scenes.Make("Water");
        water.AddComponent<PlanarReflection>();
        water.AddComponent<WaterBase>();
        GameObject tile = Scenes.Make("WaterTile", water.transform);
        tile.AddComponent<WaterTile>();
        tile.AddComponent<MeshRenderer>();

        Transform hud = Scenes.Make("Canvas").transform;
        // Program's commands reach these objects by name through GameObject.Find, so renaming them
        // changes the command paths. Neither slider has a number field, and the booster slider
        // runs up to 5.
        Scenes.MakeSlider("HealthSlider", hud, 100f, 100f, false);
        Scenes.MakeSlider("Booster Slider", hud, 5f, 5f, false);
        Scenes.Label("BulletCount", hud, "");
        Scenes.Label("ScoreText", hud, "");
        Scenes.Label("DeathTimeText", hud, "");
        Scenes.MakeButton("RespawnButton", hud);
        // The Option and Disconnect buttons sit under GameMenu, so hiding GameMenu hides both of
        // them.
        Transform menu = Scenes.Make("GameMenu", hud).transform;
        Scenes.MakeButton("OptionButton", menu);
        Scenes.MakeButton("DisconnectButton", menu);
        // This is the same option menu as the start menu's, built again on this level's canvas.
        Scenes.OptionMenu(hud);
        Scenes.Make("ScoreListPanel", Scenes.Make("ScoreMenu", hud).transform);
        GameObject warning = Scenes.Label("OutOfBoundsWarning", hud, "Out of bounds! Turn back").gameObject;
        // The label is hidden at start. Because GameObject.Find skips inactive objects, the label
        // is handed to the Boundary directly below.
        warning.SetActive(false);

        // Ignore Raycast layer, so that spawn points' safety checks leave it out.
        GameObject bounds = Scenes.Make("Boundary");
        bounds.layer = 2;
        bounds.transform.position = new Vector3(0f, 1000f, 0f);
        BoxCollider area = bounds.AddComponent<BoxCollider>();
        area.isTrigger = true;
        // The trigger covers x and z from -1900 to 1900 and y from 0 to 2000. That is 50 inside
        // the walls' inner faces and 100 beyond where bots and pickups come.
        area.size = new Vector3(3800f, 2000f, 3800f);
        bounds.AddComponent<Boundary>().outOfBoundUI = warning;
    }
}
