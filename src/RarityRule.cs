using System;
using UnityEngine;

[Serializable]
public struct RarityRule
{
    public RarityTier tier;
    /// <summary>
    /// Relative weight: chance is this weight divided by the sum of all rule weights.
    /// </summary>
    [Min(0f)] public float weight;      // raw selection weight (relative)
    [Min(0f)] public float multiplier;  // strength multiplier
}
