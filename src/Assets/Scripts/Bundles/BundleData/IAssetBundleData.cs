/*
 * Describes one asset bundle by name, version and size coefficient; SetAssetBundle is the only
 * member that takes a bundle in.
 */
using UnityEngine;

namespace Assets.Scripts.Bundles.BundleData
{
    public interface IAssetBundleData
    {
        string Name { get; }
        string Version { get; }
        float AssetSizeCoef { get; }
        AssetBundle AssetBundle { get; }
        void SetAssetBundle(AssetBundle assetBundle);
    }
}
