using LorbeRen;

namespace Assets.Scripts.Shared
{
    /// <summary>
    /// ScaleFXTypes comes from LorbeRen through the using static directive.
    /// </summary>
    public struct AnimatorData_PlayScaleFX
    {
        public AnimatorActions Action;
        public ScaleFXTypes ScaleFX;
    }
}
