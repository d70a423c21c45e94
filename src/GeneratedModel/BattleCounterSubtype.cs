/*
 * Byte-sized battle counter subtypes with explicit values 0 to 2.
 */
namespace GeneratedModel
{
    public enum BattleCounterSubtype : byte
    {
        Participation = 0,
        Win = 1,
        WinInARow = 2
    }
}
