/*
 * Four logic task kinds; ProcessSpells is 0 and the default.
 */
namespace Assets.Scripts.Shared
{
    public enum LogicTaskType
    {
        ProcessSpells,
        ProcessCharacters,
        BurnCharacters,
        PushCharacters
    }
}
