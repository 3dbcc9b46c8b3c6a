/*
 * Holds how much experience one orb gives; the amount can be replaced after cloning.
 */
using UnityEngine;

public sealed class XPOrb : MonoBehaviour
{
    [SerializeField] private int xp = 1;

    public int XP => xp;

    public void SetXP(int amount)
    {
        xp = amount;
    }
}
