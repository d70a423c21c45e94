/*
 * Maps each bundle type to a bundle name and to a PlayerPrefs key for its version; the static
 * constructor fills both maps once before first use.
 */
using System;
using System.Collections.Generic;

namespace Assets.Scripts.Bundles
{
    public static class BundlesConst
    {
        private const string AssetBundleVersionKey = "AssetBundleVersionKey_";

        private static Dictionary<BundleTypeEnum, string> _assetBundleNames;

        private static Dictionary<BundleTypeEnum, string> _assetBundleVersionKeys;

        static BundlesConst()
        {
            InitBundleNames();
            InitBundleVersionKeys();
        }

        private static void InitBundleNames()
        {
            _assetBundleNames = new Dictionary<BundleTypeEnum, string>();
            // Unknown maps to an empty string, which the getters also return for unmapped types,
            // so callers cannot tell the two apart.
            _assetBundleNames.Add(BundleTypeEnum.Unknown, String.Empty);
            _assetBundleNames.Add(BundleTypeEnum.Ui, "ui");
        }

        private static void InitBundleVersionKeys()
        {
            _assetBundleVersionKeys = new Dictionary<BundleTypeEnum, string>();
            _assetBundleVersionKeys.Add(BundleTypeEnum.Unknown, String.Empty);
            // The key is the prefix plus "_ui", giving "AssetBundleVersionKey__ui" with two
            // underscores.
            _assetBundleVersionKeys.Add(BundleTypeEnum.Ui, AssetBundleVersionKey + "_ui");
        }

        /// <summary>
        /// Falls back to an empty string when the type is missing from the map.
        /// </summary>
        public static string GetAssetBundleName(BundleTypeEnum bundleType)
        {
            string res;
            if (_assetBundleNames.TryGetValue(bundleType, out res))
            {
                return res;
            }

            return String.Empty;
        }

        public static string GetAssetBundleVersionKey(BundleTypeEnum bundleType)
        {
            string res;
            if (_assetBundleVersionKeys.TryGetValue(bundleType, out res))
            {
                return res;
            }

            return String.Empty;
        }

    }
}
