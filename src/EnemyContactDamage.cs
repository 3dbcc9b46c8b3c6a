/*
 * Damages a touching object tagged Player at most once per tick interval while the collision
 * lasts. Targets with no Health, or already dead, are skipped, and only a landed hit starts the
 * cooldown.
 */
using UnityEngine;

public sealed class EnemyContactDamage : MonoBehaviour
{
    [SerializeField] private int damage = 5;
    [SerializeField] private float tickInterval = 0.35f;

    private float _nextTickTime;

    private void OnCollisionStay2D(Collision2D collision)
    {
        if (Time.time < _nextTickTime) return;

        if (!collision.collider.CompareTag("Player"))
            return;

        var h = collision.collider.GetComponent<Health>();
        if (h == null || h.IsDead) return;

        h.TakeDamage(damage);
        _nextTickTime = Time.time + tickInterval;
    }
}
