/// <summary>
/// Rarity levels, paired with a weight and a multiplier in RarityRule.
/// </summary>
public enum RarityTier { Common, Rare, Epic, Legendary }
