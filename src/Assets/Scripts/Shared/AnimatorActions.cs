/*
 * Byte-backed animator commands; Unknown is 0 and the rest number on in declaration order, so
 * inserting a member shifts the later values. Each AnimatorData struct carries one of these in its
 * Action field.
 */
namespace Assets.Scripts.Shared
{
    public enum AnimatorActions : byte
    {
        Unknown = 0,

        MoveFromTo,

        Spell_MeteorShower_SpawnMeteor,
        
        GetObjectImpactPointPosition,

        // Fx
        PlayJumpFX,
        PlayScaleFX,

        // Core
        StopMovement_SetPosition_PlayAttackOnce,
        Spell_ChainLightning_Discharge,

        Pause_ON,
        Pause_OFF,

        SoftPause_ON,
        SoftPause_OFF,

        Stop,

        Play_ATTACK,
        Play_DISAPPEAR,
        Play_ZAP,

        PlayAttackOnce,

        PlayPreview,
    }
}
