/*
 * Builds the game's prefab assets and registers three scenes with Engine: the title menu at build
 * index 0, the arena at 1 and the win screen at 2, in that order. Prefabs are made once per
 * Register call and never enter a scene. A scene's builder runs only when SceneManager loads its
 * index, and it wires these shared prefabs into the objects it creates. Private serialized fields,
 * which a scene file would fill, are set through reflection. The arena floor, spawn points and
 * player all lie on the y 0 plane, and the camera sits 30 above it looking down.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;

/// <summary>
/// The game's three scenes and their prefab assets, made in code as the engine would load them
/// from the scene files. Art is a blank placeholder. The arena lies flat at y 0: its box is thin,
/// so its floor is the water plane that the player, enemies, markers, shells and hitboxes meet on.
/// </summary>
public static class Scenes
{
    /// <summary>
    /// These are layer numbers, not masks. Fields that take a mask get 1 &lt;&lt; layer, so the
    /// arena is 64, the player 128 and enemies 256.
    /// </summary>
    public const int ArenaLayer = 6, PlayerLayer = 7, EnemyLayer = 8;

    // Enemies, bosses and buffs are scaled down by WaveManager; their boxes come out about 1 wide.
    static readonly Vector3 SpawnedBox = new Vector3(40f, 13.3f, 20f);

    /// <summary>
    /// Must run before the first SceneManager.LoadScene, since Engine.LoadScene logs an error for
    /// an index with no registered scene. Calling it again appends three more scenes at indices 3
    /// to 5 rather than replacing these.
    /// </summary>
    public static void Register()
    {
        // The test clip goes to each scene's MusicSoundSync. The title clip is reached only
        // through the title canvas's dictionary, under the key that its LoopMusic event passes.
        AudioClip title = new AudioClip("title"), normal = new AudioClip("normal"), boss = new AudioClip("boss");
        AudioClip splash = new AudioClip("splash"), blowup = new AudioClip("blowup"), test = new AudioClip("test");

        // Prefab assets
        GameObject effect = Engine.Prefab("WaterExplosionEffect");
        effect.AddComponent<SpriteRenderer>();
        effect.AddComponent<AnimScriptCollection>();
        effect.AddComponent<Animator>().AddEvent(0.5f, "BlowUpLikeSigma");

        GameObject hitbox = Engine.Prefab("WaterExplosion");
        var explosion = hitbox.AddComponent<WaterExplosionFucker>();
        explosion.actualWaterExplosion = effect;
        explosion.splash = splash;
        // The collider is fetched here rather than added, then made a trigger so it reports
        // overlaps instead of blocking.
        hitbox.GetComponent<BoxCollider>().isTrigger = true;

        GameObject bullet = Engine.Prefab("Bullet");
        bullet.AddComponent<SpriteRenderer>();
        // Every shooter below shares this bullet. The bullet refers to the hitbox prefab, which
        // refers to the effect prefab, so the chain runs bullet to hitbox to effect.
        bullet.AddComponent<Bullet>().hitboxPrefab = hitbox;

        GameObject pointer = Engine.Prefab("Pointer");
        pointer.AddComponent<SpriteRenderer>();
        // The mask 64 limits the pointer to the arena floor's layer.
        pointer.AddComponent<PointerMovement>().arenaLayer = 1 << ArenaLayer;

        GameObject healthBar = Engine.Prefab("HealthBar");
        // This one health bar prefab, a green Fill image, is handed to the player and to every
        // enemy.
        Child("Fill", healthBar).AddComponent<Image>().color = Color.green;

        GameObject pause = Engine.Prefab("PauseMenu");
        var menu = pause.AddComponent<PauseMenuUI>();
        menu.menu = Child("Menu", pause);
        menu.PauseScreen = Child("PauseScreen", menu.menu);
        menu.SettingsScreen = Child("SettingsScreen", menu.menu);
        menu.SoundVolumeSlider = Child("SoundVolume", menu.SettingsScreen).AddComponent<Slider>();
        menu.MusicVolumeSlider = Child("MusicVolume", menu.SettingsScreen).AddComponent<Slider>();
        // Both screens start hidden, the settings screen under a hidden menu. Copies made by
        // Instantiate start the same way, because CloneTree copies activeSelf.
        menu.SettingsScreen.SetActive(false);
        menu.menu.SetActive(false);

        var jetski = Enemy<JetskiEnemy>("Jetski", healthBar);
        jetski.markerPrefab = pointer;

        var pirate = Enemy<PirateShipEnemy>("PirateShip", healthBar);
        pirate.bulletPrefab = bullet;
        pirate.markerPrefab = pointer;
        pirate.cannon = Child("Cannon", pirate.gameObject).transform;

        var puffer = Enemy<PufferfishEnemy>("Pufferfish", healthBar);
        puffer.explosionEffectPrefab = effect;
        // blowup is a private field, so it goes through Set. A misspelt name makes GetField return
        // null and the call throw.
        Set(puffer, "blowup", blowup);

        var whale = Enemy<RaggedWhale>("RaggedWhale", healthBar);
        whale.bulletPrefab = bullet;
        whale.markerPrefab = pointer;

        var steamship = Enemy<SteamshipEnemy>("Steamship", healthBar);
        steamship.bulletPrefab = bullet;
        steamship.markerPrefab = pointer;
        // The two cannons sit 10 units either side of the hull's origin in its local space, while
        // the pirate ship's single cannon sits at the origin.
        steamship.leftCannon = Child("LeftCannon", steamship.gameObject, new Vector3(-10f, 0, 0)).transform;
        steamship.rightCannon = Child("RightCannon", steamship.gameObject, new Vector3(10f, 0, 0)).transform;

        // The whole list is handed to WaveManager as buffObjectPrefabs. Each buff gets the same
        // trigger box as an enemy.
        var buffs = new List<BuffObject> { Buff<HPRestorationBuff>("HPRestoration"), Buff<SpeedBoostBuff>("SpeedBoost"), Buff<InvincibilityBuff>("Invincibility") };

        GameObject bubbles = Engine.Prefab("BubbleGroup");
        // Three bubbles 0.5 apart, at local x 0, 0.5 and 1.
        for (int i = 0; i < 3; i++)
        {
            GameObject bubble = Child("Bubble" + i, bubbles, new Vector3(i * 0.5f, 0, 0));
            bubble.AddComponent<BubbleShit>();
            bubble.AddComponent<SpriteRenderer>();
        }

        // Build index 0
        Engine.AddScene("TitleMenu", () =>
        {
            // The identity rotation looks along +z, so a camera at z -10 faces the canvas and the
            // bubbles at z 5.
            MainCamera(new Vector3(0, 0, -10f), Quaternion.identity);
            Music(test);
            var canvas = new GameObject("TitleCanvas");
            canvas.AddComponent<Canvas>();
            Child("NormalButton", canvas);
            // Only the endless button is referenced; TitleScreenUI's Start shows it when the
            // BeatGame key exists. The normal button carries no component.
            canvas.AddComponent<TitleScreenUI>().endlessButton = Child("EndlessButton", canvas);
            var events = canvas.AddComponent<AnimScriptCollection>();
            // Maps "title" to the title clip, which is the key the LoopMusic event passes at time
            // 0.
            events.dumbShitHere = Dictionary(("title", title));
            var intro = canvas.AddComponent<Animator>();
            intro.AddEvent(0f, "SetCanvasToCamera");
            intro.AddEvent(0f, "LoopMusic", "title");
            Bubbles(bubbles, new Vector3(0, 0, 5f));
        });

        // Build index 1
        Engine.AddScene("Arena", () =>
        {
            // Euler(90, 0, 0) turns the camera's forward from +z to -y. From y 30 it therefore
            // looks straight down at the arena, with world +z at the top of the view.
            MainCamera(new Vector3(0, 30f, 0), Quaternion.Euler(90f, 0, 0));
            Music(test);
            var waves = new GameObject("WaveManager");
            GameObject arena = Child("Arena", waves);
            arena.layer = ArenaLayer;
            // Turned 90 degrees about x, local z becomes world -y. The 20 by 20 by 0.2 box then
            // lies flat across x and z, and its -0.1 centre offset becomes +0.1, so it spans y 0
            // to 0.2.
            arena.transform.localRotation = Quaternion.Euler(90f, 0, 0);
            var floor = arena.AddComponent<BoxCollider>();
            floor.size = new Vector3(20f, 20f, 0.2f);
            floor.center = new Vector3(0, 0, -0.1f);
            floor.isTrigger = true;
            // 128 | 256 = 384 selects the player and enemy layers.
            arena.AddComponent<TriggerArenaThing>().targetLayer = (1 << PlayerLayer) | (1 << EnemyLayer);
            // The solid left edge that a pufferfish runs into; on the default layer, so the pointer and the arena
            // ignore it.
            var edge = Child("LeftEdge", waves, new Vector3(-10.5f, 0, 0)).AddComponent<BoxCollider>();
            // A 1 by 1 by 20 wall along z, at x -10.5, just outside the floor's x -10 edge.
            edge.size = new Vector3(1f, 1f, 20f);

            // As a child of the arena, the player inherits its 90-degree tilt. Its world position
            // is set after parenting and puts it at z -6 on the floor.
            var player = Child("Player", arena);
            // BuffObject's trigger checks for this tag.
            player.tag = "Player";
            player.layer = PlayerLayer;
            player.transform.position = new Vector3(0, 0, -6f);
            var movement = player.AddComponent<PlayerMovement>();
            movement.mousePointerPrefab = pointer;
            movement.bulletPrefab = bullet;
            movement.pauseUI = pause;
            movement.healthBarPrefab = healthBar;
            player.AddComponent<BoxCollider>();
            player.AddComponent<SpriteRenderer>();
            // Disabled, so Engine.Frame's animator pass skips it.
            player.AddComponent<Animator>().enabled = false;

            var manager = waves.AddComponent<WaveManager>();
            // Four spawn points: two at z 6 and two at z 0, each at x -6 or 6, and each a child
            // transform of the wave manager.
            manager.spawnPoints = new[] { new Vector3(-6f, 0, 6f), new Vector3(6f, 0, 6f), new Vector3(-6f, 0, 0), new Vector3(6f, 0, 0) }
                .Select((p, i) => Child("SpawnPoint" + i, waves, p).transform).ToArray();
            // Two normal waves, closed by the whale and then the steamship as bosses. Each allows
            // at most 3 enemies at once, a value set by the Wave helper.
            manager.normalModeWaves = new List<WaveManager.Wave>
            {
                Wave(whale, (jetski, 2), (pirate, 1), (puffer, 1)),
                Wave(steamship, (jetski, 2), (pirate, 1), (puffer, 2))
            };
            // Endless mode starts from a wave with the same makeup as the first normal wave.
            manager.endlessModeBaseWave = Wave(whale, (jetski, 2), (pirate, 1), (puffer, 1));
            manager.bossMusic = boss;
            manager.normalMusic = normal;
            manager.buffObjectPrefabs = buffs;

            var volume = new GameObject("Volume").AddComponent<Volume>();
            volume.sharedProfile = new VolumeProfile();
            // Bloom is the only override in the profile that ProfileSettingsManager is given.
            volume.sharedProfile.Add<Bloom>(true);
            volume.gameObject.AddComponent<ProfileSettingsManager>().volume = volume;
            // In the arena the bubbles sit 3 below the floor; in the title they sit at z 5, behind
            // the canvas.
            Bubbles(bubbles, new Vector3(0, -3f, 0));
        });

        // Build index 2
        Engine.AddScene("You Win", () =>
        {
            MainCamera(new Vector3(0, 0, -10f), Quaternion.identity);
            new GameObject("WinFlag").AddComponent<ShittyFuckingSolution>();
            var random = new GameObject("WinAnimation");
            random.AddComponent<ShittyfuckingScriptjusttogetaRandomvalueONCEandsetitasanimationvalueSMH>();
            random.AddComponent<Animator>().AddEvent(0f, "Shit");
            var events = new GameObject("WinEvents");
            events.AddComponent<AnimScriptCollection>().dumbShitHere = Dictionary();
            // Three seconds in, this event passes 0, the title's build index, to LoadScene. The
            // events' dictionary is empty.
            events.AddComponent<Animator>().AddEvent(3f, "LoadScene", 0);
        });
    }

    /// <summary>
    /// SetParent with false keeps the new object's local values, so localPosition is measured from
    /// the parent and defaults to its origin.
    /// </summary>
    static GameObject Child(string name, GameObject parent, Vector3 localPosition = default)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent.transform, false);
        go.transform.localPosition = localPosition;
        return go;
    }

    // The engine fills private serialized fields from the scene file.
    static void Set(object target, string field, object value) =>
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);

    /// <summary>
    /// Makes an enemy prefab on layer 8 with a SpawnedBox trigger and the shared health bar. It
    /// returns the script so callers can wire its own prefabs, and Wave later uses the script's
    /// gameObject.
    /// </summary>
    static T Enemy<T>(string name, GameObject healthBar) where T : HealthBarController
    {
        GameObject go = Engine.Prefab(name);
        go.layer = EnemyLayer;
        go.AddComponent<SpriteRenderer>();
        var box = go.AddComponent<BoxCollider>();
        box.size = SpawnedBox;
        box.isTrigger = true;
        var enemy = go.AddComponent<T>();
        enemy.healthBarPrefab = healthBar;
        return enemy;
    }

    static BuffObject Buff<T>(string name) where T : BuffObject
    {
        GameObject go = Engine.Prefab(name);
        go.AddComponent<SpriteRenderer>();
        var box = go.AddComponent<BoxCollider>();
        box.size = SpawnedBox;
        box.isTrigger = true;
        return go.AddComponent<T>();
    }

    /// <summary>
    /// Every wave built here allows 3 enemies at once. Each pair supplies a prefab and its
    /// maxCount.
    /// </summary>
    static WaveManager.Wave Wave(HealthBarController boss, params (HealthBarController enemy, int maxCount)[] enemies) => new WaveManager.Wave
    {
        enemies = enemies.Select(e => new WaveManager.EnemyType { enemyPrefab = e.enemy.gameObject, maxCount = e.maxCount }).ToList(),
        bossPrefab = boss.gameObject,
        maxEnemiesAtOnce = 3
    };

    /// <summary>
    /// Entries go straight into the private pairs list, in argument order. With no arguments the
    /// dictionary stays empty, as on the win screen.
    /// </summary>
    internal static SerializableDictionary<Object> Dictionary(params (string key, Object value)[] entries)
    {
        var dictionary = new SerializableDictionary<Object>();
        var pairs = (List<SerializableDictionary<Object>.SerializableKeyValuePair>)dictionary.GetType()
            .GetField("pairs", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(dictionary);
        foreach (var (key, value) in entries)
        {
            pairs.Add(new SerializableDictionary<Object>.SerializableKeyValuePair { Key = key, Value = value });
        }
        return dictionary;
    }

    static void MainCamera(Vector3 position, Quaternion rotation)
    {
        // Camera.main looks up the MainCamera tag, and Program aims the mouse through that camera.
        var camera = new GameObject("Main Camera") { tag = "MainCamera" };
        camera.transform.position = position;
        camera.transform.rotation = rotation;
        camera.AddComponent<Camera>();
    }

    /// <summary>
    /// The scene's clip becomes sfx_test, and the sync gets separate music and sound sources as
    /// children.
    /// </summary>
    static void Music(AudioClip test)
    {
        var sync = new GameObject("MusicSoundSync").AddComponent<MusicSoundSync>();
        sync.follow = true;
        sync.sfx_test = test;
        sync.musicobject = Child("Music", sync.gameObject).AddComponent<AudioSource>();
        sync.soundobject = Child("Sound", sync.gameObject).AddComponent<AudioSource>();
    }

    /// <summary>
    /// Gives the bubble spawner the group prefab, 3 instances and a 16 by 1 by 8 placement area
    /// centred on position.
    /// </summary>
    static void Bubbles(GameObject group, Vector3 position)
    {
        var spawner = new GameObject("Bubbles");
        spawner.transform.position = position;
        var area = spawner.AddComponent<BoxCollider>();
        area.size = new Vector3(16f, 1f, 8f);
        var bubbles = spawner.AddComponent<RandomBubbleFucker>();
        bubbles.prefab = group;
        bubbles.placementArea = area;
        bubbles.numberOfInstances = 3;
        bubbles.spriteOrderInLayer = 2;
    }
}
