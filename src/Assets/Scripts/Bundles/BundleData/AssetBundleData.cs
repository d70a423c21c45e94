/*
 * Describes one asset bundle: its type, a name looked up in BundlesConst, a version string read
 * from PlayerPrefs, and the loaded AssetBundle once a download stores it.
 */
using UnityEngine;

namespace Assets.Scripts.Bundles.BundleData
{
    public class AssetBundleData : IAssetBundleData
    {
        #region Constructor & Destructor

        public AssetBundleData(BundleTypeEnum assetBundleType)
        {
            // Set first because GetName and GetVersion both read it.
            AssetBundleType = assetBundleType;
            Name = GetName();
            Version = GetVersion();
        }

        #endregion

        #region IAssetBundleData realisation

        public string Name { get; private set; }

        public string Version { get; private set; }

        public float AssetSizeCoef { get; private set; }

        /// <summary>
        /// Null until SetAssetBundle is called.
        /// </summary>
        public AssetBundle AssetBundle { get; private set; }

        public BundleTypeEnum AssetBundleType { get; private set; }

        public void SetAssetBundle(AssetBundle assetBundle)
        {
            AssetBundle = assetBundle;
        }

        #endregion

        #region private methods
        private string GetName()
        {
            return BundlesConst.GetAssetBundleName(AssetBundleType);
        }

        private string GetVersion()
        {
            var key = BundlesConst.GetAssetBundleVersionKey(AssetBundleType);
            // A type with no version key, such as Unknown, gets an empty version; when a key
            // exists but nothing is stored under it, the result is also empty.
            if (string.IsNullOrEmpty(key))
            {
                return string.Empty;
            }

            return PlayerPrefs.GetString(key, string.Empty);
        }
        #endregion
    }
}
