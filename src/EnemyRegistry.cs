/*
 * Keeps one scene-wide list of chasing enemies and exposes it read-only. Any second registry that
 * wakes up destroys its own GameObject.
 */
using System.Collections.Generic;
using UnityEngine;

public sealed class EnemyRegistry : MonoBehaviour
{
    public static EnemyRegistry Instance { get; private set; }

    // One reusable list so we can allocate it once.
    private readonly List<EnemyChase> _enemies = new List<EnemyChase>(512);

    public IReadOnlyList<EnemyChase> Enemies => _enemies;

    private void Awake()
    {
        if (Instance && Instance != this)
        {
            Destroy(gameObject);
            return;
        }
        Instance = this;
    }

    public void Register(EnemyChase e)
    {
        _enemies.Add(e);
    }

    public void Unregister(EnemyChase e)
    {
        // Removal is a linear search that takes out the first match, so an enemy registered twice
        // needs two Unregister calls.
        _enemies.Remove(e);
    }
}
