/// <summary>
/// Network constants: a fixed magic number and byte lengths for strings and for 16-, 32- and 64-bit
/// integers.
/// </summary>
public static class NetworkConst
{
    public const uint Magic = 3735929054;

    public const byte StringLength = 2;
    public const byte Int16Length = 2;
    public const byte Int32Length = 4;
    public const byte Int64Length = 8;
}
