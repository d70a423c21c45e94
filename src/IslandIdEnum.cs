/// <summary>
/// Island identifiers backed by uint; 0 is Unknown and islands count from 1.
/// </summary>
public enum IslandIdEnum : uint
{
    Unknown = 0,
    Arctic_01 = 1,
    Lunapark_02 = 2,
    Paradise_03 = 3,
    Temple_04 = 4
}
