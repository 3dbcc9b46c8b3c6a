// The engine's part, not the game's: builds scene 0 in code as its scene file would hold it.
using System.Collections.Generic;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Tilemaps;

public static class ExampleScene
{
    /// <summary>
    /// Filled by each Build; Program reads these to send commands and to print its status line.
    /// </summary>
    public static Transform Player, Shadow, Camera;
    public static Tilemap Ground;
    public static GameObject StartMenu, HowToPlay, Hud, WinPanel;
    public static TMP_Text TimerText, WaveText, BossText;
    public static GameFlowManager Flow;
    public static EnemySpawner Spawner;

    /// <summary>
    /// Guards the sceneLoaded subscription, so a second Load adds no second handler and the scene
    /// is not built twice per load.
    /// </summary>
    private static bool _subscribed;
    private static Sprite _sprite;
    private static AudioClip _deathClip;
    private static XPOrb _orb;

    public static void Load()
    {
        // Build runs when the engine reports scene 0 loaded, and again on each later load.
        if (!_subscribed) SceneManager.sceneLoaded += (scene, mode) => Build();
        _subscribed = true;
        SceneManager.LoadScene(0);
    }

    /// <summary>Sets a serialized field by name, as the engine does from the scene file.</summary>
    public static void Set(object target, string field, object value) =>
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(target, value);

    private static void Build()
    {
        // One 1×1 texture with its pivot at the centre and one pixel per unit; every renderer here
        // shares this sprite.
        _sprite = Sprite.Create(new Texture2D(1, 1, TextureFormat.RGBA32, false), new Rect(0, 0, 1, 1), new Vector2(0.5f, 0.5f), 1f);
        // 8820 samples at 44100 Hz on one channel make a clip 0.2 seconds long.
        _deathClip = AudioClip.Create("EnemyDeath", 8820, 1, 44100, false);
        // Prefab templates sit under an inactive object, so that they never wake.
        var prefabs = new GameObject("Prefabs");
        prefabs.SetActive(false);
        // The orb template is made first because Enemy hands _orb to each enemy's death component.
        _orb = Child(prefabs, "XPOrb").AddComponent<XPOrb>();
        _orb.gameObject.AddComponent<SpriteRenderer>().sprite = _sprite;
        // After the name come HP, speed, scale and XP: the slime has 3 HP, moves 1.5 units per
        // second at normal size and yields 1 XP.
        var slime = Enemy(prefabs, "Slime", 3, 1.5f, 1f, 1);
        var bat = Enemy(prefabs, "Bat", 1, 2.5f, 1f, 2);
        var ghoul = Enemy(prefabs, "Ghoul", 8, 1.2f, 1f, 3);
        var miniBosses = new GameObject[4];
        for (int i = 0; i < 4; i++)
            miniBosses[i] = Enemy(prefabs, "MiniBoss" + (i + 1), 40 + 20 * i, 1.5f, 2f, 10).gameObject;
        var finalBoss = Enemy(prefabs, "FinalBoss", 500, 1.2f, 3f, 50).gameObject;

        // Scene objects are filled while inactive, then woken together, as a loaded scene is.
        var roots = new List<GameObject>();
        // Every scene root is made inactive and recorded, so that all of them are woken in this
        // order at the end.
        GameObject Root(string name)
        {
            var go = new GameObject(name);
            go.SetActive(false);
            roots.Add(go);
            return go;
        }

        var player = Root("Player");
        player.tag = "Player";
        // Set while the object is inactive, so Health.Awake, which runs on waking, starts
        // CurrentHP at 100 instead of the default 10.
        Set(player.AddComponent<Health>(), "maxHP", 100);
        player.AddComponent<CircleCollider2D>();
        player.AddComponent<SpriteRenderer>().sprite = _sprite;
        Player = player.transform;

        var shadow = Root("PlayerShadow");
        shadow.AddComponent<SpriteRenderer>().sprite = _sprite;
        shadow.AddComponent<KeepUpright>().Init(Player);
        Shadow = shadow.transform;

        var camera = Root("Main Camera");
        camera.transform.position = new Vector3(0f, 0f, -10f);
        Set(camera.AddComponent<CameraFollow2D>(), "target", Player);
        Camera = camera.transform;

        var grid = Root("Grid");
        // Program counts this tilemap's non-empty tiles for its status line.
        Ground = Child(grid, "Ground").AddComponent<Tilemap>();
        var grass = grid.AddComponent<InfiniteGrassTilemap>();
        Set(grass, "target", Player);
        Set(grass, "grassVariants", new TileBase[] { new Tile { name = "Grass1" }, new Tile { name = "Grass2" }, new Tile { name = "Grass3" } });

        Root("EnemyRegistry").AddComponent<EnemyRegistry>();

        Spawner = Root("EnemySpawner").AddComponent<EnemySpawner>();
        Set(Spawner, "player", Player);
        Set(Spawner, "enemyPrefab", slime);
        // Start times are seconds of game time: Swarm from 0 with one bat a second, and Horde from
        // 60 with two bats or ghouls every 0.75 s.
        Set(Spawner, "waves", new[]
        {
            new EnemySpawner.Wave { name = "Swarm", startTime = 0f, spawnInterval = 1f, spawnPerTick = 1, spawnRadius = 12f, spawnRadiusJitter = 2f, enemyPrefabs = new[] { bat } },
            new EnemySpawner.Wave { name = "Horde", startTime = 60f, spawnInterval = 0.75f, spawnPerTick = 2, spawnRadius = 12f, spawnRadiusJitter = 2f, enemyPrefabs = new[] { bat, ghoul } },
            // Left empty, so the spawner's fallbacks fill it in: "Wave 3" with the slime.
            new EnemySpawner.Wave { startTime = 180f, spawnRadiusJitter = 2f },
        });

        // The four panels are plain children of the canvas; Program reports whichever of them are
        // active in the hierarchy.
        var canvas = Root("Canvas");
        StartMenu = Child(canvas, "StartMenuPanel");
        HowToPlay = Child(canvas, "HowToPlayPanel");
        Hud = Child(canvas, "HUDPanel");
        WinPanel = Child(canvas, "WinPanel");
        TimerText = Child(Hud, "TimerText").AddComponent<TextMeshProUGUI>();
        WaveText = Child(Hud, "WaveText").AddComponent<TextMeshProUGUI>();
        BossText = Child(Hud, "BossText").AddComponent<TextMeshProUGUI>();

        // GameFlowManager is given every object built above through its serialized fields.
        Flow = Root("GameFlow").AddComponent<GameFlowManager>();
        Set(Flow, "player", Player);
        Set(Flow, "enemySpawner", Spawner);
        Set(Flow, "miniBossPrefabs", miniBosses);
        Set(Flow, "finalBossPrefab", finalBoss);
        Set(Flow, "startMenuPanel", StartMenu);
        Set(Flow, "howToPlayPanel", HowToPlay);
        Set(Flow, "hudPanel", Hud);
        Set(Flow, "winPanel", WinPanel);
        Set(Flow, "timerText", TimerText);
        Set(Flow, "waveText", WaveText);
        Set(Flow, "bossText", BossText);

        // Waking in list order runs Awake and OnEnable on the player's components before the flow
        // manager's, and every field is already set by then.
        foreach (var root in roots) root.SetActive(true);
    }

    private static GameObject Child(GameObject parent, string name)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent.transform, false);
        return go;
    }

    /// <summary>
    /// Builds an inactive enemy template under prefabs and returns its EnemyChase, which the waves
    /// use as a prefab reference.
    /// </summary>
    private static EnemyChase Enemy(GameObject prefabs, string name, int hp, float speed, float scale, int xp)
    {
        var go = Child(prefabs, name);
        // Program's contact test multiplies the collider radius by this scale, so larger enemies
        // touch the player from farther off.
        go.transform.localScale = new Vector3(scale, scale, 1f);
        go.AddComponent<SpriteRenderer>().sprite = _sprite;
        go.AddComponent<CircleCollider2D>();
        // Set on the template; Instantiate copies serialized fields, so each clone starts with
        // this maximum.
        Set(go.AddComponent<Health>(), "maxHP", hp);
        var chase = go.AddComponent<EnemyChase>();
        Set(chase, "moveSpeed", speed);
        go.AddComponent<EnemyContactDamage>();
        var death = go.AddComponent<EnemyDeath>();
        Set(death, "deathClip", _deathClip);
        Set(death, "xpPrefab", _orb);
        Set(death, "xpAmount", xp);
        go.AddComponent<EnemyMiniHealthBar>();
        return chase;
    }
}
