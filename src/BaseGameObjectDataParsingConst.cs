/// <summary>
/// Constant key names used when parsing game-object data: one per component section plus a Metadata
/// entry. Each value matches its constant's name without the Key prefix.
/// </summary>
public static class BaseGameObjectDataParsingConst
{
    public const string KeyComponentBattle = "ComponentBattle";
    public const string KeyComponentBuff = "ComponentBuff";
    public const string KeyComponentHp = "ComponentHp";
    public const string KeyComponentMove = "ComponentMove";
    public const string KeyComponentPathFinder = "ComponentPathFinder";
    public const string KeyComponentRadar = "ComponentRadar";
    public const string KeyComponentSpecial = "ComponentSpecial";
    public const string KeyMetadata = "Metadata";
}
