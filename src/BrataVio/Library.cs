namespace BrataVio
{
    /// <summary>
    /// Device integrity checks for the plugin.
    /// </summary>
    public static class Library
    {
        /// <summary>
        /// Checks if the device is jailbroken.
        /// </summary>
        /// <returns>
        /// <code>
        /// true    - if device is a jailbroken machine;
        /// false   - in other cases (the device isn't jailbroken, this platform isn't supported). 
        /// </code>
        /// </returns>
        public static bool IsDeviceJailBroken()
        {
            // Returns false on every platform, so callers always get "not jailbroken".
            return false;
        }
    }
}
