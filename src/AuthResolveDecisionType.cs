/// <summary>
/// Unknown is -1; UpdateGcAccWithCurrentUser equals TakeLocalUserAndIgnoreGc, both 0.
/// </summary>
public enum AuthResolveDecisionType
{
    Unknown = -1,
    
    TakeLocalUserAndIgnoreGc,
    UpdateGcAccWithCurrentUser = TakeLocalUserAndIgnoreGc,
    TakeUserFromGcAuth,
    Cancel,
}
