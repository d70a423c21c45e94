/*
 * Bundle manager contract: DownloadBundles starts the work, Changed raises
 * AssetBundlesManagerEventArgs, and the generic methods load or instantiate named assets as T.
 */
using System;
using UnityEngine;

namespace Assets.Scripts.Bundles
{
    public interface IAssetBundlesManager
    {
        event EventHandler<AssetBundlesManagerEventArgs> Changed;

        void DownloadBundles();

        T InstantiateFromBundle<T>(string assetName) where T : UnityEngine.Object;
        T LoadFromBundle<T>(string assetName) where T : UnityEngine.Object;
    }
}
