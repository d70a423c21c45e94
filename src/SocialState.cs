/// <summary>
/// Two enums for social binding and login status; their defaults are Unknown and Loading.
/// </summary>
public enum SocialBindState
{
    Unknown,
    Loading,
    Binded
}

public enum SocialState
{
    Loading,
    Unavailable,
    LoggedIn
}
