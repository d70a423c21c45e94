using Assets.Scripts.Logic.Component;

namespace Assets.Scripts.BattleSystem.ObjectStorageFacilities.Storage.Data
{
    /// <summary>
    /// The logic component kinds as ObjectStorage ticks them, one phase each; the values are the
    /// kinds the components register with (see Kind).
    /// </summary>
    public enum EComponentType
    {
        STATUS_EFFECTS = Kind.Buff,
        MOVE = Kind.Move,
        LIFETIME_CONTROL = Kind.Health,
        WEAPON = Kind.Combat
    }
}
