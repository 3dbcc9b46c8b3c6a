/*
 * Drives the run's menus, clock and boss schedule. Awake freezes time with timeScale 0 and shows
 * the start menu, and Play starts the run and the spawner. Each running frame advances the clock,
 * updates the timer and wave text, and feeds the spawner a difficulty that rises linearly to 1 at
 * the final boss time. It spawns one mini boss per interval and then the final boss, whose death
 * shows the win panel and freezes time again.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using TMPro;

public sealed class GameFlowManager : MonoBehaviour
{
    [Header("Refs")]
    [SerializeField] private Transform player;
    [SerializeField] private EnemySpawner enemySpawner;

    [Header("Boss Prefabs")]
    [SerializeField] private GameObject[] miniBossPrefabs; // 4 prefabs (1..4)
    [SerializeField] private GameObject finalBossPrefab;   // 1 prefab

    [Header("UI Panels")]
    [SerializeField] private GameObject startMenuPanel;
    [SerializeField] private GameObject howToPlayPanel;
    [SerializeField] private GameObject hudPanel;          // contains Timer + Boss text
    [SerializeField] private GameObject winPanel;

    [Header("HUD")]
    [SerializeField] private TMP_Text timerText;
    [SerializeField] private TMP_Text waveText;   // wave display
    [SerializeField] private TMP_Text bossText;

    [Header("Run Settings")]
    [SerializeField] private float finalBossTimeSeconds = 300f;     // 5 minutes
    [SerializeField] private float miniBossIntervalSeconds = 60f;   // every minute
    [SerializeField] private int miniBossCount = 4;                 // 1..4 minutes

    [Header("Boss Spawn")]
    [SerializeField] private float bossSpawnRadius = 10f;
    [SerializeField] private bool stopSpawnsDuringFinalBoss = true;

    private float _runTime = 0f;
    private bool _running = false;

    private int _nextMiniBossIndex = 1; // 1..4
    private bool _finalBossSpawned = false;

    private void Awake()
    {
        // Start in menu state
        ShowStartMenu();
    }

    private void Update()
    {
        if (!_running) return;

        _runTime += Time.deltaTime;

        UpdateTimerUI(_runTime);

        // Tell the spawner how difficult we are right now.
        // The spawner becomes faster as time goes on.
        if (enemySpawner != null)
        {
            // At 150 s with the default 300 s final boss time, difficulty is 0.5.
            float diff01 = Mathf.Clamp01(_runTime / finalBossTimeSeconds);
            enemySpawner.SetDifficulty01(diff01);

            if (waveText != null)
                waveText.text = "Wave: " + enemySpawner.CurrentWaveName;
        }


        // Mini boss at 60s, 120s, 180s, 240s (1..4 minutes)
        float nextMiniTime = _nextMiniBossIndex * miniBossIntervalSeconds;
        // Only one mini boss can spawn per frame. The index advances even when SpawnMiniBoss
        // returns early, so a missing player or prefab skips that boss for the rest of the run.
        if (_nextMiniBossIndex <= miniBossCount && _runTime >= nextMiniTime)
        {
            SpawnMiniBoss(_nextMiniBossIndex);
            _nextMiniBossIndex++;
        }

        // Final boss at 300s (5 minutes)
        if (!_finalBossSpawned && _runTime >= finalBossTimeSeconds)
        {
            // The flag is set before spawning, so the final boss is attempted once per run,
            // whatever SpawnFinalBoss does.
            _finalBossSpawned = true;
            SpawnFinalBoss();
        }
    }

    // ---------- UI BUTTON HOOKS (OnClick) ----------

    public void OnPlayClicked()
    {
        StartRun();
    }

    public void OnHowToPlayClicked()
    {
        if (startMenuPanel) startMenuPanel.SetActive(false);
        if (howToPlayPanel) howToPlayPanel.SetActive(true);
    }

    public void OnQuitClick()
    {
        Application.Quit();
    }

    public void OnHowToPlayBackClicked()
    {
        if (howToPlayPanel) howToPlayPanel.SetActive(false);
        if (startMenuPanel) startMenuPanel.SetActive(true);
    }

    public void OnRestartClicked()
    {
        var scene = SceneManager.GetActiveScene();
        // After the reload, Awake runs again, so the player returns to the start menu with time
        // frozen.
        SceneManager.LoadScene(scene.buildIndex);
    }

    /// <summary>
    /// Returns to the menu without reloading, so enemies and bosses already spawned stay in the
    /// scene. The spawner isn't stopped, but its clock can't advance while timeScale is 0.
    /// </summary>
    public void OnMainMenuClicked()
    {
        // "Main Menu button in winpanel" functionality
        ShowStartMenu();
    }

    // ---------- FLOW ----------

    private void ShowStartMenu()
    {
        // A timeScale of 0 makes scaled deltaTime zero, pausing physics and the run and spawn
        // clocks while the menu is shown.
        Time.timeScale = 0f;
        _running = false;

        if (startMenuPanel) startMenuPanel.SetActive(true);
        if (howToPlayPanel) howToPlayPanel.SetActive(false);
        if (hudPanel) hudPanel.SetActive(false);
        if (winPanel) winPanel.SetActive(false);

        // optional: clear boss text
        if (bossText) bossText.text = "";
    }

    private void StartRun()
    {
        Time.timeScale = 1f;
        _runTime = 0f;
        _running = true;

        // The boss schedule resets, so a run started again from the menu schedules every boss
        // again.
        _nextMiniBossIndex = 1;
        _finalBossSpawned = false;

        if (startMenuPanel) startMenuPanel.SetActive(false);
        if (howToPlayPanel) howToPlayPanel.SetActive(false);
        if (hudPanel) hudPanel.SetActive(true);
        if (winPanel) winPanel.SetActive(false);

        if (bossText) bossText.text = "";

        if (enemySpawner != null)
            enemySpawner.Begin();
    }

    private void SpawnMiniBoss(int minuteIndex)
    {
        if (!player) return;

        if (miniBossPrefabs == null || miniBossPrefabs.Length == 0)
            return;

        // minuteIndex is 1..4 -> array index 0..3
        int idx = Mathf.Clamp(minuteIndex - 1, 0, miniBossPrefabs.Length - 1);
        // Minute 1 maps to element 0, and when there are more minutes than prefabs the last prefab
        // is reused. For example, minute 4 with two prefabs uses element 1.
        var prefab = miniBossPrefabs[idx];
        if (!prefab) return;

        Vector3 spawnPos = PickBossSpawnPos();
        GameObject go = Instantiate(prefab, spawnPos, Quaternion.identity);

        // If your boss has EnemyChase, register it so the game sees it as an enemy
        var chase = go.GetComponent<EnemyChase>();
        // The EnemyChase may sit on the root or on a child, and the first one found gets the
        // player as its target.
        if (!chase) chase = go.GetComponentInChildren<EnemyChase>();
        if (chase) chase.SetTarget(player);

        if (EnemyRegistry.Instance && chase)
            EnemyRegistry.Instance.Register(chase);

        string label = $"MINI BOSS {minuteIndex}/{miniBossCount}!";
        if (bossText) bossText.text = label;

        // Optional: clear the "MINI BOSS..." text when it dies
        var hp = go.GetComponent<Health>();
        if (hp != null)
        {
            // Only this boss's own label is cleared, not a newer boss text that is showing.
            hp.Died += () =>
            {
                if (bossText && bossText.text == label) bossText.text = "";
            };
        }
    }

    private void SpawnFinalBoss()
    {
        if (!player) return;

        if (!finalBossPrefab)
            return;

        // Stopping also freezes the spawner's run time, which only a later Begin resets.
        if (stopSpawnsDuringFinalBoss && enemySpawner != null)
            enemySpawner.Stop();

        Vector3 spawnPos = PickBossSpawnPos();
        GameObject go = Instantiate(finalBossPrefab, spawnPos, Quaternion.identity);

        var chase = go.GetComponent<EnemyChase>();
        if (!chase) chase = go.GetComponentInChildren<EnemyChase>();
        if (chase) chase.SetTarget(player);

        if (EnemyRegistry.Instance && chase)
            EnemyRegistry.Instance.Register(chase);

        if (bossText) bossText.text = "FINAL BOSS!";

        // Win when the FINAL boss dies
        var hp = go.GetComponent<Health>();
        if (hp != null)
        {
            // Only the final boss's Died event ends the run; mini boss deaths just clear their
            // label.
            hp.Died += Win;
        }
        else
        {
            Debug.LogWarning("Final boss prefab has no Health component. Win won't trigger.");
        }
    }

    private Vector3 PickBossSpawnPos()
    {
        Vector2 dir = Random.insideUnitCircle.normalized;
        // Bosses appear exactly bossSpawnRadius from the player, 10 units by default, in a random
        // direction with no jitter.
        Vector3 offset = new Vector3(dir.x, dir.y, 0f) * bossSpawnRadius;
        return player.position + offset;
    }

    private void Win()
    {
        _running = false;
        // Freezing time stops physics and the scaled-time clocks behind the win panel.
        Time.timeScale = 0f;

        if (hudPanel) hudPanel.SetActive(false);
        if (winPanel) winPanel.SetActive(true);

        if (bossText) bossText.text = "YOU WIN!";
    }

    private void UpdateTimerUI(float seconds)
    {
        if (!timerText) return;

        // For example, 125.7 s floors to 125 and is shown as 02:05. Minutes past 99 simply print
        // with more digits.
        int total = Mathf.FloorToInt(seconds);
        int m = total / 60;
        int s = total % 60;
        timerText.text = $"{m:00}:{s:00}";
    }
}
