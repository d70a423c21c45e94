/*
 * Purchase kinds numbered 0 to 3 in source order, with Unknown as the zero default.
 */
namespace Assets.Scripts.Shared
{
    public enum PurchaseTypeEnum
    {
        Unknown = 0,
        Internal,
        External,
        DailyTaskReward
    }
}
