/*
 * Drives the game through its example scene and checks the results. Every test class derives from
 * SceneTest, whose constructor loads the scene and runs one frame of zero length, so each test
 * begins on the start menu. Tests then pass text commands such as click, wait, move and hit to
 * Program.Execute and read HUD texts, the enemy registry, health values, tiles and transforms
 * through the static members of ExampleScene. JobTests follow whole features of a run, and
 * RuleTests probe edge cases, often calling Set with a field name and value before pressing Play.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Tilemaps;
using Xunit;
using static ExampleScene;

// The engine's state is global, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Each test starts on a freshly loaded example scene and drives it with the example's commands.</summary>
public abstract class SceneTest
{
    /// <summary>
    /// xUnit creates a new test-class instance for each test, so the scene is reloaded before every
    /// test rather than once per class.
    /// </summary>
    protected SceneTest()
    {
        Load();
        EngineHost.RunFrame(0f);
    }

    /// <summary>
    /// Assert.True takes the command as its failure message, so a rejected command fails the test
    /// and names itself; commands run in the order given.
    /// </summary>
    protected static void Run(params string[] commands)
    {
        foreach (var command in commands) Assert.True(Program.Execute(command), command);
    }

    protected static IReadOnlyList<EnemyChase> Enemies => EnemyRegistry.Instance.Enemies;
    protected static Health PlayerHealth => Player.GetComponent<Health>();
    protected static float DistanceToPlayer(Component c) => Vector3.Distance(c.transform.position, Player.position);
    /// <summary>
    /// Single throws unless exactly one listed enemy has that name, so this also checks that the
    /// name is unique.
    /// </summary>
    protected static EnemyChase Named(string name) => Enemies.Single(e => e.gameObject.name == name);
    protected static TileBase TileAt(int x, int y) => Ground.GetTile(new Vector3Int(x, y, 0));
}

public sealed class JobTests : SceneTest
{
    [Fact]
    public void Menu_OpensPaused_HowToPlayAndBack_Quit()
    {
        Assert.Equal(0f, Time.timeScale);
        Assert.True(StartMenu.activeSelf);
        Assert.False(Hud.activeSelf);
        Run("click OnHowToPlayClicked");
        Assert.True(HowToPlay.activeSelf);
        Assert.False(StartMenu.activeSelf);
        Run("click OnHowToPlayBackClicked");
        Assert.True(StartMenu.activeSelf);
        Assert.False(HowToPlay.activeSelf);
        // The handler is removed straight after the click because Application.quitting is static
        // and would otherwise outlive this test.
        bool quit = false;
        System.Action onQuit = () => quit = true;
        Application.quitting += onQuit;
        Run("click OnQuitClick");
        Application.quitting -= onQuit;
        Assert.True(quit);
    }

    [Fact]
    public void Run_ShowsHudTimerAndWave_MainMenuPausesAgain()
    {
        Run("click OnPlayClicked");
        Assert.True(Hud.activeSelf);
        Assert.False(StartMenu.activeSelf);
        Assert.Equal(1f, Time.timeScale);
        // 125 seconds is 2 minutes and 5 seconds, shown as minutes and seconds, each with two
        // digits.
        Run("wait 125");
        Assert.Equal("02:05", TimerText.text);
        Assert.Equal("Wave: Horde", WaveText.text);
        Run("click OnMainMenuClicked");
        Assert.True(StartMenu.activeSelf);
        Assert.False(Hud.activeSelf);
        Assert.Equal(0f, Time.timeScale);
    }

    [Fact]
    public void Waves_SpawnTheWavesEnemiesAroundThePlayer()
    {
        Run("click OnPlayClicked", "wait 1");
        var bat = Named("Bat(Clone)");
        Assert.InRange(DistanceToPlayer(bat), 10f, 14f);
        Assert.Equal("Wave: Swarm", WaveText.text);
        Run("wait 2");
        // There is one enemy at 1 s and three at 3 s, consistent with one new spawn per second in
        // this wave.
        Assert.Equal(3, Enemies.Count);
    }

    [Fact]
    public void Chase_EnemiesCloseIn_AndTheDeadLeaveTheRegistry()
    {
        Run("click OnPlayClicked", "wait 1");
        var bat = Enemies[0];
        float before = DistanceToPlayer(bat);
        Run("wait 1");
        // Over one second the bat must close 2 to 2.5 units, which bounds its chase speed per
        // second.
        Assert.InRange(before - DistanceToPlayer(bat), 2f, 2.5f);
        Run("hit 1000");
        Assert.Empty(Enemies);
    }

    [Fact]
    public void ContactDamage_TouchingEnemiesHurtThePlayer()
    {
        Run("click OnPlayClicked", "wait 8");
        // Eight seconds are enough for enemies to reach the player and land at least one hit, but
        // not enough to kill them from 100 HP.
        Assert.InRange(PlayerHealth.CurrentHP, 1, 95);
        // Each contact costs 5 HP, as RuleTests also shows (100 to 95 to 90), so the total loss
        // must be a multiple of 5.
        Assert.Equal(0, (100 - PlayerHealth.CurrentHP) % 5);
    }

    [Fact]
    public void Death_PlaysOneSoundAndDropsOneOrbWithTheEnemysXP()
    {
        Run("click OnPlayClicked", "wait 2");
        var places = Enemies.Select(e => e.transform.position).ToList();
        // The first one dies before the hit, which finds it still listed and dead.
        Enemies[0].GetComponent<Health>().TakeDamage(1000);
        Run("hit 1000");
        Assert.Empty(Enemies);
        var orbs = Object.FindObjectsOfType<XPOrb>();
        // Each death yields its own orb and sound, the early death included, so two enemies give
        // two of each.
        Assert.Equal(2, orbs.Length);
        Assert.All(orbs, orb => Assert.Equal(2, orb.XP));
        Assert.All(orbs, orb => Assert.Contains(orb.transform.position, places));
        var sounds = Object.FindObjectsOfType<AudioSource>();
        Assert.Equal(2, sounds.Length);
        Assert.All(sounds, s => Assert.True(s.isPlaying && s.pitch >= 0.9f && s.pitch <= 1.1f && s.volume == 0.8f));
        Run("wait 0.5");
        // Within half a second the death sounds have finished and their objects are gone.
        Assert.Empty(Object.FindObjectsOfType<AudioSource>());
    }

    [Fact]
    public void MiniHealthBar_HiddenAtFull_ShrinksFromTheRight_KeepsItsWorldSize()
    {
        Set(Flow, "miniBossIntervalSeconds", 1f);
        Run("click OnPlayClicked", "wait 1");
        var boss = Named("MiniBoss1(Clone)");
        var bar = boss.transform.Find("MiniHealthBar");
        Assert.False(bar.gameObject.activeSelf);
        Run("hit 10");
        Assert.True(bar.gameObject.activeSelf);
        var fill = bar.Find("Fill");
        // 30 of 40 HP: 9 of 12 pixels, the left edge where a full bar's is.
        Assert.Equal(9 * 0.008f, fill.localScale.x, 5);
        // A full bar is 12 pixels of 0.008 centred at 0, so its left edge is at -0.048. With 9
        // pixels the scale is 0.072, and the centre must be at -0.012 for the left edge to stay at
        // -0.048.
        Assert.Equal(-6 * 0.008f, fill.localPosition.x - fill.localScale.x / 2f, 5);
        // A world scale of 1 means the bar cancels whatever scale the boss has.
        Assert.Equal(1f, bar.lossyScale.x, 5);
        Assert.Equal(1f, bar.lossyScale.y, 5);
        Assert.True(bar.position.y > boss.transform.position.y + boss.GetComponent<SpriteRenderer>().bounds.extents.y);
    }

    [Fact]
    public void MiniBosses_ComeEachInterval_UpToFour_TextClearedAtDeath()
    {
        Set(Flow, "miniBossIntervalSeconds", 1f);
        Run("click OnPlayClicked", "wait 1");
        Assert.Equal("MINI BOSS 1/4!", BossText.text);
        Assert.Equal(10f, DistanceToPlayer(Named("MiniBoss1(Clone)")), 3);
        Run("hit 1000");
        Assert.Equal("", BossText.text);
        // With a 1 s interval, bosses come at 1, 2, 3 and 4 s. The first was killed, so three
        // remain listed, and the cap of four means no fifth boss appears by 5.5 s.
        Run("wait 4.5");
        Assert.Equal("MINI BOSS 4/4!", BossText.text);
        Assert.Equal(3, Enemies.Count(e => e.gameObject.name.StartsWith("MiniBoss")));
    }

    [Fact]
    public void FinalBoss_StopsTheSpawner_ItsDeathWins()
    {
        Set(Flow, "finalBossTimeSeconds", 2f);
        Run("click OnPlayClicked", "wait 2");
        Assert.Equal("FINAL BOSS!", BossText.text);
        int count = Enemies.Count;
        Run("wait 3");
        // An unchanged count over three seconds shows that nothing new spawns after the final
        // boss.
        Assert.Equal(count, Enemies.Count);
        Run("hit 100000");
        Assert.True(WinPanel.activeSelf);
        Assert.False(Hud.activeSelf);
        Assert.Equal("YOU WIN!", BossText.text);
        Assert.Equal(0f, Time.timeScale);
    }

    [Fact]
    public void Restart_ReloadsTheSceneFromTheMenu()
    {
        Run("click OnPlayClicked", "wait 2", "click OnRestartClicked");
        Assert.True(StartMenu.activeSelf);
        Assert.Empty(Enemies);
        Assert.Empty(Object.FindObjectsOfType<EnemyChase>());
        // After the reload the timer shows nothing until Play is pressed. It then restarts from
        // zero, so one second later it reads 00:01.
        Assert.Equal("", TimerText.text);
        Run("click OnPlayClicked", "wait 1");
        Assert.Equal("00:01", TimerText.text);
        Assert.Single(Enemies);
    }

    [Fact]
    public void Camera_EasesToThePlayer()
    {
        Run("click OnPlayClicked", "move 5 5", "wait 1");
        Assert.Equal(5f, Camera.position.x, 3);
        Assert.Equal(5f, Camera.position.y, 3);
        // The camera keeps its depth of -10 while easing onto the player's x and y.
        Assert.Equal(-10f, Camera.position.z, 3);
    }

    [Fact]
    public void Grass_KeepsSevenBySevenChunks_AndAChunkComesBackTheSame()
    {
        int Tiles() => Ground.GetTilesBlock(Ground.cellBounds).Count(tile => tile);
        // 7 × 7 chunks of 32 × 32 tiles are 50,176 tiles.
        Assert.Equal(7 * 7 * 32 * 32, Tiles());
        var row = Enumerable.Range(0, 32).Select(x => TileAt(x, 7)).ToArray();
        // Differing tiles in one row show that the grass is not a single repeated tile.
        Assert.True(row.Distinct().Count() > 1);
        Run("move 100 -100", "wait 0.1");
        Assert.Equal(7 * 7 * 32 * 32, Tiles());
        // At (100, -100) the player's chunk row is far below y = 7, so that row has been dropped
        // while the tile count stays the same.
        Assert.Null(TileAt(0, 7));
        Run("move 0 0", "wait 0.1");
        // The tiles are compared one for one, so a chunk generated again must pick the same tile
        // objects in the same places.
        Assert.Equal(row, Enumerable.Range(0, 32).Select(x => TileAt(x, 7)));
    }

    [Fact]
    public void KeepUpright_FollowsItsTargetUpright()
    {
        Run("move 3 4", "wait 0.1");
        Assert.Equal(3f, Shadow.position.x, 5);
        // The shadow sits 0.15 below the player's y: 4 - 0.15 = 3.85.
        Assert.Equal(3.85f, Shadow.position.y, 5);
        Assert.Equal(Quaternion.identity, Shadow.rotation);
    }
}

public sealed class RuleTests : SceneTest
{
    [Fact]
    public void ContactDamage_OnlyThePlayer_OnCooldown_NotWhenDead()
    {
        Run("click OnPlayClicked", "wait 1");
        var enemy = Enemies[0];
        var rock = new GameObject("Rock");
        var rockHealth = rock.AddComponent<Health>();
        // The rock has Health and a collider but is not the player, so it must keep its full 10
        // HP.
        enemy.SendMessage("OnCollisionStay2D", new Collision2D(rock.AddComponent<CircleCollider2D>()));
        Assert.Equal(10, rockHealth.CurrentHP);
        var touch = new Collision2D(Player.GetComponent<CircleCollider2D>());
        enemy.SendMessage("OnCollisionStay2D", touch);
        Assert.Equal(95, PlayerHealth.CurrentHP);
        // A second touch in the same instant is within the cooldown, so health stays at 95. After
        // 0.375 s the cooldown has passed and the next touch takes 5 more.
        enemy.SendMessage("OnCollisionStay2D", touch);
        Assert.Equal(95, PlayerHealth.CurrentHP);
        Run("wait 0.375");
        enemy.SendMessage("OnCollisionStay2D", touch);
        Assert.Equal(90, PlayerHealth.CurrentHP);
        // This brings the player to 0 HP. The counter is added afterwards so that only changes
        // caused by the later touch would count.
        PlayerHealth.TakeDamage(90);
        int changes = 0;
        PlayerHealth.HealthChanged += (current, max) => changes++;
        Run("wait 0.375");
        enemy.SendMessage("OnCollisionStay2D", touch);
        Assert.Equal(0, changes);
    }

    [Fact]
    public void Waves_EmptyValuesFallBack_NoWavesUseTheFallbackEnemy()
    {
        // Before its start time, the first wave is used.
        Set(Spawner, "waves", new[] { new EnemySpawner.Wave { startTime = 5f } });
        // A wave given only a start time takes the name "Wave 1" and spawns Slime, two of them in
        // the first second.
        Run("click OnPlayClicked", "wait 1");
        Assert.Equal("Wave: Wave 1", WaveText.text);
        Assert.Equal(2, Enemies.Count);
        Assert.All(Enemies, e => Assert.Equal("Slime(Clone)", e.gameObject.name));

        Load();
        // With no waves at all, the wave text falls back to "Wave" and spawning still goes on.
        Set(Spawner, "waves", new EnemySpawner.Wave[0]);
        Run("click OnPlayClicked", "wait 1");
        Assert.Equal("Wave: Wave", WaveText.text);
        Assert.Equal(2, Enemies.Count);
    }

    [Fact]
    public void Difficulty_AtOneHalvesTheSpawnInterval()
    {
        // Without a final boss prefab the spawner goes on past the final boss time.
        Set(Flow, "finalBossTimeSeconds", 0.01f);
        Set(Flow, "finalBossPrefab", null);
        // The count is taken long after the 0.01 s final boss time, so the spawner must still be
        // running.
        Run("click OnPlayClicked", "wait 2");
        Assert.Equal(4, Enemies.Count);
    }

    [Fact]
    public void FinalBossWithoutHealth_NeverWins()
    {
        var prefabs = new GameObject("MorePrefabs");
        prefabs.SetActive(false);
        var boss = new GameObject("HealthlessBoss");
        boss.transform.SetParent(prefabs.transform, false);
        boss.AddComponent<EnemyChase>();
        Set(Flow, "finalBossPrefab", boss);
        Set(Flow, "finalBossTimeSeconds", 1f);
        // The boss has an EnemyChase but no Health, so a hit cannot kill it. It stays the only
        // listed enemy, and the run is never won.
        Run("click OnPlayClicked", "wait 1", "hit 100000");
        Assert.Equal("FINAL BOSS!", BossText.text);
        Assert.Single(Enemies);
        Assert.False(WinPanel.activeSelf);
    }

    [Fact]
    public void Grass_ChunksBelowZero()
    {
        // The player at (-0.5, -0.5) stands in cell (-1, -1). The asserted cells fit seven 32-tile
        // chunks per axis around chunk -1, covering tiles -128 through 95, so -128 is filled and
        // 96 is empty.
        Run("move -0.5 -0.5", "wait 0.1");
        Assert.NotNull(TileAt(-128, -128));
        Assert.Null(TileAt(96, 0));
    }
}
