using System;
using System.Collections.Generic;
using System.IO;
using LORVINOR.Base;
using UnityEngine;

namespace LORVINOR.Services
{
    public enum BundleStatus
    {
        LOADING, SUCCESS, FAILED
    }

    /// <summary>
    /// Loads asset bundles from persistentDataPath/AssetBundles/{platform}/, downloading a bundle
    /// from the CDN first when the local file is missing or its version differs, and keeps each
    /// loaded bundle by path until RemoveBundle.
    /// </summary>
    public class BundleManager : Singleton<BundleManager>
    {
        public BundleFileHandler bundleFileHandler;

        private Dictionary<string, AssetBundle> loadedBundles = new Dictionary<string, AssetBundle>();

        void Awake()
        {
            if (bundleFileHandler == null)
            {
                bundleFileHandler = gameObject.AddComponent<BundleFileHandler>();
            }
        }

        /// <summary>
        /// Bundle file name of a resource, also its key in the bundle data.
        /// </summary>
        public static string GetBundleName(string resource)
        {
            return resource.ToLower();
        }

        /// <summary>
        /// Path of a resource's bundle file on the device.
        /// </summary>
        public static string GetBundlePath(string resource)
        {
            return Path.Combine(Application.persistentDataPath, "AssetBundles/" + AppConfig.Platform.ToLower() + "/") + GetBundleName(resource);
        }

        /// <summary>
        /// onDone gets (error, bundle): error is null on success. The owner name is not needed to load.
        /// </summary>
        public void LoadAssetBundle(string bundlePath, string md5, Action<string, AssetBundle> onDone, string ownerName = null)
        {
            if (loadedBundles.ContainsKey(bundlePath))
            {
                onDone(null, loadedBundles[bundlePath]);
            }
            else if (File.Exists(bundlePath) && PlayerPrefs.GetString(bundlePath) == md5)
            {
                LoadFromFile(bundlePath, onDone);
            }
            else
            {
                string baseUrl = AppConfig.CDNUrl + "/" + AppController.Instance.CDN_VERSION;
                string relativePath = "/AssetBundles/" + AppConfig.Platform.ToLower() + "/" + Path.GetFileName(bundlePath);
                bundleFileHandler.DownloadBundle(baseUrl, relativePath, md5, delegate(string fileName, string error) {
                    if (string.IsNullOrEmpty(error))
                    {
                        LoadFromFile(bundlePath, onDone);
                    }
                    else
                    {
                        onDone(error, null);
                    }
                });
            }
        }

        private void LoadFromFile(string bundlePath, Action<string, AssetBundle> onDone)
        {
            AssetBundle bundle = loadedBundles.ContainsKey(bundlePath) ? loadedBundles[bundlePath] : AssetBundle.CreateFromFile(bundlePath);
            if (bundle == null)
            {
                onDone("cannot load asset bundle " + bundlePath, null);
                return;
            }
            loadedBundles[bundlePath] = bundle;
            onDone(null, bundle);
        }

        public void RemoveBundle(string bundlePath)
        {
            if (loadedBundles.ContainsKey(bundlePath))
            {
                loadedBundles[bundlePath].Unload(false);
                loadedBundles.Remove(bundlePath);
            }
        }

        /// <summary>
        /// The asset from the resource's bundle, which must be loaded already; null otherwise.
        /// </summary>
        public T LoadResourceFromBundle<T>(string resource, string assetName) where T : UnityEngine.Object
        {
            AssetBundle bundle;
            return loadedBundles.TryGetValue(GetBundlePath(resource), out bundle) ? bundle.Load(assetName, typeof(T)) as T : null;
        }

        public bool IsResourceExistsInBundle(string resource, string assetName)
        {
            AssetBundle bundle;
            return loadedBundles.TryGetValue(GetBundlePath(resource), out bundle) && bundle.Contains(assetName);
        }
    }
}
