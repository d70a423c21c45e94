/*
 * Bundle categories; Unknown is 0 and the default, Ui is 1.
 */
namespace Assets.Scripts.Bundles
{
    public enum BundleTypeEnum
    {
        Unknown,
        Ui
    }
}
