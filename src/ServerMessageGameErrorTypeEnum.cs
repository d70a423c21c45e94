namespace ClientModel
{
    /// <summary>
    /// Result code of a game request; None is 0, the server's answer for success.
    /// </summary>
    public enum ServerMessageGameErrorTypeEnum : byte
    {
        None = 0
    }
}
