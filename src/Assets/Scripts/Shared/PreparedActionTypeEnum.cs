/*
 * Tags prepared actions with explicit values. Unknown is 0xFF, so the zero default is Loyalty, not
 * Unknown.
 */
namespace Assets.Scripts.Shared
{
    public enum PreparedActionTypeEnum
    {
        Unknown = 0xFF,
        Loyalty = 0x00,
        ExternalPurchase = 0x01,
        InternalPurchase = 0x02,
        DailyTaskCompletion = 0x03,
    }
}
