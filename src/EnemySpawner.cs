/*
 * Spawns enemies in a ring around the player on a timer, between Begin and Stop. Each frame it
 * picks the latest started wave and fills any non-positive wave values from the fallback fields.
 * The spawn interval is then divided by a multiplier driven by the difficulty that callers set
 * through SetDifficulty01. The chosen wave name is published for display.
 */
using UnityEngine;

public sealed class EnemySpawner : MonoBehaviour
{
    [System.Serializable]
    public struct Wave
    {
        public string name;

        [Tooltip("Seconds into the run when this wave becomes active.")]
        public float startTime;

        /// <summary>
        /// A zero or negative spawnInterval, spawnPerTick or spawnRadius falls back to the
        /// spawner's own field. Jitter is taken as it is.
        /// </summary>
        [Header("Spawn")]
        public float spawnInterval;
        public int spawnPerTick;
        public float spawnRadius;
        public float spawnRadiusJitter;

        [Header("Enemy Prefabs (random pick)")]
        public EnemyChase[] enemyPrefabs;
    }

    [Header("References")]
    [SerializeField] private Transform player;

    [Header("Fallback (used if Waves is empty)")]
    [SerializeField] private EnemyChase enemyPrefab;
    [SerializeField] private float spawnInterval = 0.5f;
    [SerializeField] private int spawnPerTick = 1;
    [SerializeField] private float spawnRadius = 12f;
    [SerializeField] private float spawnRadiusJitter = 2f;

    [Header("Waves (optional)")]
    [Tooltip("Sorted by startTime ascending. If empty, fallback settings are used.")]
    [SerializeField] private Wave[] waves;

    [Tooltip("At difficulty=1, spawn interval is divided by this amount (smaller interval = faster spawns).")]
    [SerializeField] private float maxSpawnRateMultiplier = 2f;

    [Header("Difficulty Scaling (optional)")]
    [Tooltip("0..1 value set by GameFlow. Scales spawn rate smoothly on top of wave settings.")]
    [Range(0f, 1f)]
    [SerializeField] private float difficulty01 = 0f;
  

    // Public read-only info for your HUD
    public string CurrentWaveName { get; private set; } = "—";

    private bool _running = false;
    private float _timer = 0f;
    private float _runTime = 0f;

    public float RunTimeSeconds => _runTime;

    public void Begin()
    {
        _running = true;
        _timer = 0f;
        _runTime = 0f;
    }

    public void Stop()
    {
        _running = false;
    }

    public void SetDifficulty01(float t01)
    {
        difficulty01 = Mathf.Clamp01(t01);
    }

    private void Update()
    {
        if (!_running) return;
        if (!player) return;

        _runTime += Time.deltaTime;

        var settings = GetSettingsForTime(_runTime);

        // Scale spawn rate by difficulty (0..1)
        float mult = Mathf.Lerp(1f, Mathf.Max(1f, maxSpawnRateMultiplier), difficulty01);
        // With multiplier 2 and difficulty 0.5, mult is 1.5, so a 0.5 s interval becomes about
        // 0.333 s. Multipliers below 1 are raised to 1, so difficulty never slows spawning. The
        // 0.02 s floor caps spawning at 50 ticks per second.
        float effectiveInterval = Mathf.Max(0.02f, settings.spawnInterval / mult);

        _timer += Time.deltaTime;
        if (_timer < effectiveInterval) return;
        // Resetting to zero drops any overshoot, so at most one tick fires per frame, even after a
        // long frame.
        _timer = 0f;

        for (int i = 0; i < settings.spawnPerTick; i++)
            SpawnOne(settings);
    }

    private WaveSettings GetSettingsForTime(float time)
    {
        // Start from fallback defaults
        var settings = new WaveSettings
        {
            name = "Wave",
            spawnInterval = spawnInterval,
            spawnPerTick = spawnPerTick,
            spawnRadius = spawnRadius,
            spawnRadiusJitter = spawnRadiusJitter,
            enemyPrefabs = null,              // null means use fallback enemyPrefab
            fallbackPrefab = enemyPrefab
        };

        // If no waves, just return fallback settings
        if (waves == null || waves.Length == 0)
        {
            CurrentWaveName = settings.name;
            return settings;
        }

        // Find the last wave that has started (startTime <= time)
        int index = 0;
        // Scans every wave and keeps the last index whose start has passed. This yields the latest
        // wave only if the array is sorted by startTime. Before the first start time, index stays
        // 0, so wave 0 is used early.
        for (int i = 0; i < waves.Length; i++)
        {
            if (time >= waves[i].startTime)
                index = i;
        }

        // An unnamed wave at index 2 is shown as "Wave 3".
        var w = waves[index];

        // Guard empty values (every block has a fallback!)
        settings.name = string.IsNullOrWhiteSpace(w.name) ? $"Wave {index + 1}" : w.name;
        settings.spawnInterval = (w.spawnInterval > 0f) ? w.spawnInterval : settings.spawnInterval;
        settings.spawnPerTick = (w.spawnPerTick > 0) ? w.spawnPerTick : settings.spawnPerTick;
        settings.spawnRadius = (w.spawnRadius > 0f) ? w.spawnRadius : settings.spawnRadius;
        settings.spawnRadiusJitter = w.spawnRadiusJitter; // can be 0
        // A wave with a null or empty prefab array makes SpawnOne use the fallback enemyPrefab.
        settings.enemyPrefabs = w.enemyPrefabs;

        CurrentWaveName = settings.name;

        return settings;
    }

    private void SpawnOne(WaveSettings s)
    {
        EnemyChase prefabToSpawn = null;

        if (s.enemyPrefabs != null && s.enemyPrefabs.Length > 0)
            prefabToSpawn = s.enemyPrefabs[Random.Range(0, s.enemyPrefabs.Length)];
        else
            prefabToSpawn = s.fallbackPrefab;

        if (!prefabToSpawn) return;

        // Normalizing turns the random in-circle point into a direction, so enemies land on the
        // ring rather than inside it. With radius 12 and jitter 2, the distance is between 10 and
        // 14.
        Vector2 dir = Random.insideUnitCircle.normalized;
        float r = s.spawnRadius + Random.Range(-s.spawnRadiusJitter, s.spawnRadiusJitter);
        Vector3 pos = player.position + (Vector3)(dir * r);

        var e = Instantiate(prefabToSpawn, pos, Quaternion.identity);
        e.SetTarget(player);

        // Registration happens only when a registry exists in the scene; otherwise the enemy
        // spawns untracked.
        if (EnemyRegistry.Instance) EnemyRegistry.Instance.Register(e);
    }

    // Small internal struct so we can reuse logic cleanly
    private struct WaveSettings
    {
        public string name;
        public float spawnInterval;
        public int spawnPerTick;
        public float spawnRadius;
        public float spawnRadiusJitter;
        public EnemyChase[] enemyPrefabs;
        public EnemyChase fallbackPrefab;
    }
}
