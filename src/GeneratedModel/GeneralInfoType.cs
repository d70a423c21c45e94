/*
 * Byte-sized general info kinds. Rank, at 0, is the only member and also the default value.
 */
namespace GeneratedModel
{
    public enum GeneralInfoType : byte
    {
        Rank = 0
    }
}
