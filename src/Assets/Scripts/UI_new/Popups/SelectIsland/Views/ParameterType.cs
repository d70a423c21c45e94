/*
 * Parameter kinds stored in a byte, from Health (0) through ShieldRegenerationStart (8).
 */
namespace Assets.Scripts.UI_new.Popups.SelectIsland.Views
{
    public enum ParameterType : byte
    {
        Health,
        Damage,
        AttackSpeed,
        AttackRange,
        Targets,
        Creep,
        Shield,
        ShieldRegeneration,
        ShieldRegenerationStart
    }
}
