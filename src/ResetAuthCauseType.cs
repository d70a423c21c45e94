/// <summary>
/// Be careful when changing. There are equal types with integer values on the server backend.
/// </summary>
public enum ResetAuthCauseType
{
    Unknown = 0,
    /// <summary>
    /// 49 and 50 are compared as integers elsewhere, so never renumber them.
    /// </summary>
    ThisUserIdIsBindedToAnotherGcAccount = 49,
    ThisUseridIsInactive = 50
}
