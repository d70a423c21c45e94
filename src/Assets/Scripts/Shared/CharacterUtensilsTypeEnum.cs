/*
 * None is 0 and the default; Organic and Mechanical follow as 1 and 2.
 */
namespace Assets.Scripts.Shared
{
    public enum CharacterUtensilsTypeEnum
    {
        None,

        Organic,
        Mechanical
    }
}
