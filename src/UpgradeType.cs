/// <summary>
/// Kinds of upgrade, each naming a player stat or a full heal.
/// </summary>
public enum UpgradeType
{
    PickupRadius,
    MoveSpeed,
    MaxHP,
    Damage,
    FireRate,
    FullHeal
}
