/*
 * Reacts when the attached Health reports death. It plays a pitch-varied death sound, drops an XP
 * orb carrying the configured amount, then destroys the enemy. The Died subscription made in Awake
 * is removed again in OnDestroy.
 */
using UnityEngine;

[RequireComponent(typeof(Health))]
public sealed class EnemyDeath : MonoBehaviour
{
    [SerializeField] private AudioClip deathClip;
    [SerializeField] private float deathVolume = 0.8f;
    [SerializeField] private float pitchVariance = 0.1f;

    [SerializeField] private XPOrb xpPrefab;
    [SerializeField] private int xpAmount = 1;
  

    private Health _health;

    private void Awake()
    {
        _health = GetComponent<Health>();
        _health.Died += OnDied;
    }

    private void OnDestroy()
    {
        if (_health != null)
            _health.Died -= OnDied;
    }

    private void OnDied()
    {
        // Play SFX
        if (deathClip)
        {
            // With the default variance of 0.1, the pitch lands between 0.9 and 1.1.
            float pitch = 1f + Random.Range(-pitchVariance, pitchVariance);
            OneShotAudio.Play(deathClip, transform.position, deathVolume, pitch);
        }

        // Drop XP
        if (xpPrefab)
        {
            var orb = Instantiate(xpPrefab, transform.position, Quaternion.identity);
            orb.SetXP(xpAmount);
        }

        // Destroy enemy
        Destroy(gameObject);
    }
}
