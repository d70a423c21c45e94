namespace Assets.Scripts.Shared
{
    /// <summary>
    /// None (0), Physical (1), Magical (2); not flags, so values don't combine.
    /// </summary>
    public enum LogicDamageType
    {
        None = 0,

        Physical = 1,
        Magical = 2
    }
}
