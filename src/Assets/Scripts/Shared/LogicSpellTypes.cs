/*
 * Spell kinds; None is 0 and the seven spells are numbered 1 to 7.
 */
namespace Assets.Scripts.Shared
{
    public enum LogicSpellTypes
    {
        None = 0,

        ChainLightning,
        CosmonautCapsule,
        Freezing,
        Meteor,
        MeteorShower,
        ProtectiveShield,
        Rage
    }
}
