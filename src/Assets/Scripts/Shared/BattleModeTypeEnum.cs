/*
 * Battle modes: Rush is 0 and the default, Waves is 1.
 */
namespace Assets.Scripts.Shared
{
    public enum BattleModeTypeEnum
    {
        Rush,
        Waves
    }
}
