/*
 * Streams a ground tilemap of grass tiles around a target transform in square chunks. Update turns
 * the target position into a chunk coordinate through WorldToCell and floor division. Only when
 * that coordinate changes does UpdateChunks fill each missing chunk in the square around it and
 * clear those outside it. The _loaded set records which chunks currently hold tiles, and
 * ForceRefresh empties both it and the tilemap before rebuilding. A tile's variant depends only on
 * its cell, the seed and the variation settings, so an unloaded chunk looks the same when it is
 * generated again.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Tilemaps;

public sealed class InfiniteGrassTilemap : MonoBehaviour
{
    [Header("Refs")]
    [SerializeField] private Transform target;     // Player
    [SerializeField] private Tilemap tilemap;      // Ground Tilemap

    [Header("World Settings")]
    [SerializeField] private int chunkSize = 32;   // tiles per chunk edge (e.g. 32x32 tiles)
    [SerializeField] private int viewDistanceChunks = 3; // how many chunks around player to load
    [SerializeField] private int seed = 12345;     // world seed

    [Header("Tiles")]
    [SerializeField] private TileBase[] grassVariants; // grass variant tiles

    [Header("Variation (noise)")]
    [Tooltip("Higher = larger blobs of the same variant. Lower = more speckled.")]
    [SerializeField] private float noiseScale = 0.08f; // try 0.03..0.12
    [Tooltip("Extra randomness added to break perfect noise bands.")]
    [Range(0f, 1f)]
    [SerializeField] private float jitter = 0.25f;

    [Header("Unloading")]
    [SerializeField] private bool unloadFarChunks = true;

    /// <summary>
    /// Chunk coordinates whose tiles are on the tilemap; its Add result is what keeps a chunk from
    /// being generated twice.
    /// </summary>
    private readonly HashSet<Vector2Int> _loaded = new HashSet<Vector2Int>();
    /// <summary>
    /// Scratch list reused on every unload pass, because entries cannot be removed from _loaded
    /// while it is being enumerated.
    /// </summary>
    private readonly List<Vector2Int> _toUnload = new List<Vector2Int>(256);

    private Vector2Int _lastCenterChunk;

    // ---------------------------------------------------------
    // UNITY LIFECYCLE
    // ---------------------------------------------------------

    private void Awake()
    {
        if (!tilemap)
            tilemap = GetComponentInChildren<Tilemap>();

        if (!target)
            Debug.LogWarning("InfiniteGrassTilemap: target (player) not set.");

        Random.InitState(seed);
    }

    private void Start()
    {
        ForceRefresh();
    }

    private void Update()
    {
        // Without variants, PickGrassVariant would have no tile to index, so streaming stops
        // entirely.
        if (!target || !tilemap || grassVariants == null || grassVariants.Length == 0)
            return;

        Vector2Int currentChunk = WorldToChunk(target.position);

        // Chunks are recomputed only on crossing a chunk border, not every frame.
        if (currentChunk != _lastCenterChunk)
        {
            _lastCenterChunk = currentChunk;
            UpdateChunks(currentChunk);
        }
    }

    [ContextMenu("Force Refresh")]
    public void ForceRefresh()
    {
        if (!target || !tilemap)
            return;

        // Clearing _loaded along with the tiles makes UpdateChunks regenerate every chunk in
        // range.
        _loaded.Clear();
        tilemap.ClearAllTiles();

        _lastCenterChunk = WorldToChunk(target.position);
        UpdateChunks(_lastCenterChunk);
    }

    // ---------------------------------------------------------
    // CHUNK LOGIC
    // ---------------------------------------------------------

    private void UpdateChunks(Vector2Int centerChunk)
    {
        // Load grid around center
        for (int cy = centerChunk.y - viewDistanceChunks;
             cy <= centerChunk.y + viewDistanceChunks;
             cy++)
        {
            // This covers a square of (2·viewDistanceChunks+1)² chunks; with 3 that is 7×7 = 49.
            for (int cx = centerChunk.x - viewDistanceChunks;
                 cx <= centerChunk.x + viewDistanceChunks;
                 cx++)
            {
                var chunk = new Vector2Int(cx, cy);
                if (_loaded.Add(chunk))
                    GenerateChunk(chunk);
            }
        }

        if (!unloadFarChunks)
            return;

        // Collect chunks that moved out of range
        _toUnload.Clear();

        foreach (var chunk in _loaded)
        {
            int dx = Mathf.Abs(chunk.x - centerChunk.x);
            int dy = Mathf.Abs(chunk.y - centerChunk.y);

            // This is the same square as the load loop, so a chunk is unloaded only once it leaves
            // the loaded area.
            if (dx > viewDistanceChunks || dy > viewDistanceChunks)
                _toUnload.Add(chunk);
        }

        // Unload them
        for (int i = 0; i < _toUnload.Count; i++)
        {
            ClearChunk(_toUnload[i]);
            _loaded.Remove(_toUnload[i]);
        }
    }

    private void GenerateChunk(Vector2Int chunkCoord)
    {
        int cellStartX = chunkCoord.x * chunkSize;
        int cellStartY = chunkCoord.y * chunkSize;

        // Chunk (-1, 2) with chunkSize 32 spans cells x -32..-1 and y 64..95, on the single layer
        // z = 0.
        var bounds = new BoundsInt(cellStartX, cellStartY, 0, chunkSize, chunkSize, 1);

        // SetTilesBlock fills x fastest, then y, so y is the outer loop.
        var blockTiles = new TileBase[chunkSize * chunkSize];

        int i = 0;
        for (int y = 0; y < chunkSize; y++)
        {
            for (int x = 0; x < chunkSize; x++)
            {
                int tileX = cellStartX + x;
                int tileY = cellStartY + y;

                // Assign tile based on deterministic noise
                blockTiles[i++] = PickGrassVariant(tileX, tileY);
            }
        }

        tilemap.SetTilesBlock(bounds, blockTiles);
    }

    private void ClearChunk(Vector2Int chunkCoord)
    {
        int cellStartX = chunkCoord.x * chunkSize;
        int cellStartY = chunkCoord.y * chunkSize;

        var bounds = new BoundsInt(cellStartX, cellStartY, 0, chunkSize, chunkSize, 1);
        // The array holds only nulls, so writing it removes every tile in the chunk.
        var empty = new TileBase[chunkSize * chunkSize];
        tilemap.SetTilesBlock(bounds, empty);
    }

    // ---------------------------------------------------------
    // VARIATION (EACH TILE RANDOM, BUT BLOBBY)
    // ---------------------------------------------------------

    private TileBase PickGrassVariant(int tileX, int tileY)
    {
        // The seed offset shifts which part of the Perlin field is sampled, giving a different
        // layout per seed.
        float n = Mathf.PerlinNoise(
            (tileX + seed) * noiseScale,
            (tileY + seed) * noiseScale
        );

        float h = Hash01(tileX, tileY, seed);

        // jitter 0 gives pure noise blobs and 1 gives per-tile hash values, for example n = 0.4, h
        // = 0.8, jitter 0.25 gives 0.5.
        float mixed = Mathf.Lerp(n, h, jitter);

        int index = Mathf.FloorToInt(mixed * grassVariants.Length);
        // mixed can reach 1 (the hash tops out at exactly 1), which would give index == Length;
        // clamping keeps it on the last variant.
        index = Mathf.Clamp(index, 0, grassVariants.Length - 1);

        return grassVariants[index];
    }

    // ---------------------------------------------------------
    // UTILITIES
    // ---------------------------------------------------------

    private Vector2Int WorldToChunk(Vector3 worldPos)
    {
        Vector3Int cell = tilemap.WorldToCell(worldPos);

        int cx = FloorDiv(cell.x, chunkSize);
        int cy = FloorDiv(cell.y, chunkSize);

        return new Vector2Int(cx, cy);
    }

    // Correct floor division for negative coords
    private static int FloorDiv(int a, int b)
    {
        int q = a / b;
        int r = a % b;
        // The remainder is nonzero with the opposite sign to b, e.g. a = -1, b = 32 gives q = 0, r
        // = -1, and it is lowered to -1.
        if (r != 0 && ((r > 0) != (b > 0))) q--;
        return q;
    }

    // Cheap deterministic hash → 0..1 float
    private static float Hash01(int x, int y, int s)
    {
        unchecked
        {
            int h = 17;
            h = h * 31 + x;
            h = h * 31 + y;
            h = h * 31 + s;

            // xorshift-like mixing
            h ^= (h << 13);
            h ^= (h >> 17);
            h ^= (h << 5);

            uint u = (uint)h;
            // The low 24 bits are divided by their maximum, so the result runs from 0 to 1
            // inclusive.
            return (u & 0x00FFFFFF) / 16777215f;
        }
    }
}
