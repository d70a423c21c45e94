namespace Core.Analytics
{
    /// <summary>
    /// Argument of LogCardExtendClick; values are implicit, so Upgrade is 0.
    /// </summary>
    public enum CardExtendType
    {
        /// <summary>
        /// Извести о том, что карту улучшают
        /// </summary>
        Upgrade,

        /// <summary>
        /// Извести о том, что карту скидывают
        /// </summary>
        Drop,
    }
}
