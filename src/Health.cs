using System;
using UnityEngine;

public sealed class Health : MonoBehaviour
{
    [SerializeField] private int maxHP = 10;

    public int MaxHP => maxHP;
    public int CurrentHP { get; private set; }
    public bool IsDead => CurrentHP <= 0;

    public event Action<float, float> HealthChanged;
    public event Action Died;

    private void Awake()
    {
        CurrentHP = maxHP;
    }

    public void TakeDamage(int amount)
    {
        // A dead object takes no more damage, so Died is raised only once.
        if (IsDead) return;

        CurrentHP = Mathf.Max(0, CurrentHP - amount);
        HealthChanged?.Invoke(CurrentHP, maxHP);

        if (IsDead) Died?.Invoke();
    }
}
