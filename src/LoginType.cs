/// <summary>
/// Unknown sits at uint.MaxValue, so default(LoginType) is GameCenter (0), not Unknown.
/// </summary>
public enum LoginType : uint
{
    Unknown = uint.MaxValue,
    GameCenter = 0,
    GooglePlay = 1
}
