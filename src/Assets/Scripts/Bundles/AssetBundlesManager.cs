/*
 * Tracks asset bundles, holding one UI bundle entry, and serves assets from them. Init only builds
 * that list and reports completion at once. DownloadBundles later fetches the bundles one at a
 * time through coroutines on GameCore, each success starting the next. When the queue runs out,
 * InitCompleted is raised again; an empty list instead raises Changed with Downloaded. Lookups
 * scan the list in order and take the first bundle containing the asset name.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Assets.Scripts.Boot;
using Assets.Scripts.Bundles.BundleData;
using Core;
using UnityEngine;

namespace Assets.Scripts.Bundles
{
    ///<summary>
    /// Этот класс подгружает и обращается к бандлам, в которых хранятся игровые ассеты.
    ///</summary>
    public class AssetBundlesManager : IAssetBundlesManager, IInitializable
    {
        #region Fields

        private List<IAssetBundleData> _assetBundlesDataSet;
        private Queue<IAssetBundleData> _downloadQueue;

        #endregion

        #region Implementation of IInitializable

        /// <summary>
        /// Initializing classes that use references to different systems.
        /// </summary>
        public void Init()
        {
            InitAssetBundlesDataSet();
            OnInitCompleted();
        }

        private void InitAssetBundlesDataSet()
        {
            _assetBundlesDataSet = new List<IAssetBundleData>();
            _assetBundlesDataSet.Add(new AssetBundleData(BundleTypeEnum.Ui));
        }

        private void OnInitCompleted()
        {
            if (InitCompleted != null)
            {
                InitCompleted(this, null);
            }
        }

        public event EventHandler InitCompleted;

        #endregion

        #region methods

        public event EventHandler<AssetBundlesManagerEventArgs> Changed;

        public void DownloadBundles()
        {
            // The queue is a copy of the list, so each call restarts downloading from the first
            // bundle.
            _downloadQueue = new Queue<IAssetBundleData>(_assetBundlesDataSet);
            if (_downloadQueue.Count > 0)
            {
                DownloadNextAssetBundle();
            }
            else
            {
                OnChanged(new AssetBundlesManagerEventArgs(AssetBundlesManagerEventType.Downloaded));
            }
        }

        /// <summary>
        /// Returns a new instance of the asset from the first bundle containing it, or null when
        /// none does.
        /// </summary>
        public T InstantiateFromBundle<T>(string assetName) where T : UnityEngine.Object
        {
            AssetBundle outBundle = null;
            if (BundleContainsAsset(assetName, out outBundle))
            {
                return UnityEngine.Object.Instantiate(outBundle.LoadAsset<T>(assetName));
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Returns the loaded asset itself rather than an instance, or null when no bundle has it.
        /// </summary>
        public T LoadFromBundle<T>(string assetName) where T : UnityEngine.Object
        {
            AssetBundle outBundle = null;
            if (BundleContainsAsset(assetName, out outBundle))
            {
                return outBundle.LoadAsset<T>(assetName);
            }
            else
            {
                return null;
            }
        }

        private void DownloadNextAssetBundle()
        {
            var data = _downloadQueue.Dequeue();
            Debug.Log("AssetBundleManager. Start download asset bundle named: " + data.Name);
            GameCore.Instance.StartCoroutine(DownloadAssetBundle(data));
        }

        private IEnumerator DownloadAssetBundle(IAssetBundleData assetData)
        {
            // Waits for Unity's caching system to be ready before making the request.
            while (!Caching.ready)
                yield return null;

            var www = WWW.LoadFromCacheOrDownload("", 0);
            yield return www;
            if (!string.IsNullOrEmpty(www.error))
            {
                Debug.LogError("AssetBundleManager. Failed to download asset named: " + assetData.Name);
                // A failure stops the chain: later bundles are not requested and no completion
                // event is raised.
                yield break;
            }
            assetData.SetAssetBundle(www.assetBundle);

            if (_downloadQueue.Count > 0)
            {
                DownloadNextAssetBundle();
            }
            else
            {
                // Completion of the last download is reported through InitCompleted, not Changed.
                OnInitCompleted();
            }
        }

        private void OnChanged(AssetBundlesManagerEventArgs e)
        {
            if (Changed != null)
            {
                Changed(this, e);
            }
        }

        private bool BundleContainsAsset(string assetName, out AssetBundle assetBundle)
        {
            assetBundle = null;
            foreach (var assetData in _assetBundlesDataSet)
            {
                if (assetData.AssetBundle.Contains(assetName))
                {
                    assetBundle = assetData.AssetBundle;
                    return true;
                }
            }
            return false;
        }

        #endregion
    }

    public class AssetBundlesManagerEventArgs : EventArgs
    {
        public AssetBundlesManagerEventArgs(AssetBundlesManagerEventType eventType)
        {
            EventType = eventType;
        }

        public AssetBundlesManagerEventArgs(AssetBundlesManagerEventType eventType, float progress)
        {
            EventType = eventType;
            Progress = progress;
        }

        public AssetBundlesManagerEventType EventType { get; private set; }

        /// <summary>
        /// Stays 0 when the single-argument constructor is used.
        /// </summary>
        public float Progress { get; private set; }
    }
}
