using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BestHTTP;
using QuareTor.Sdk.Core;
using QuareTor.Sdk.Logging;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace QuareTor.Sdk.AssetBundleManager
{
    /// <summary>
    /// Downloads, loads and unloads the asset bundles of the loaded collection. A bundle is on the
    /// device when it ships in StreamingAssets/AssetBundles (InStreamingAssets, or every bundle with
    /// LoadAllAssetBundlesFromStreamingAssets) or has been downloaded to
    /// persistentDataPath/AssetBundles; only the others are downloaded, from their url. Assets and
    /// scenes are found by name in the bundles' asset lists; an asset in no bundle needs nothing
    /// downloaded.
    /// </summary>
    public class AssetBundleManager : SingletonMonoBehaviour<AssetBundleManager>
    {
        private const string BUNDLE_FOLDER = "AssetBundles";

        private readonly ILog _log = LogManager.GetLogger<AssetBundleManager>();

        /// <summary>
        /// Every bundle is read from StreamingAssets and nothing is downloaded.
        /// </summary>
        public bool LoadAllAssetBundlesFromStreamingAssets;

        private AssetBundleCollection _collection;
        private readonly Dictionary<string, AssetBundle> _loadedBundles = new Dictionary<string, AssetBundle>();
        private readonly Dictionary<string, Action<bool>> _downloads = new Dictionary<string, Action<bool>>();

        /// <summary>
        /// Uses the collection from now on and marks the bundles already downloaded.
        /// </summary>
        public void LoadCollection(AssetBundleCollection collection)
        {
            _collection = collection;

            foreach (var description in _collection.Descriptions)
            {
                description.Cached = File.Exists(GetCachePath(description.Name));
            }
        }

        public void UnloadCollection()
        {
            _collection = null;
        }

        public bool HasAsset(string asset)
        {
            return GetBundleName(asset) != null;
        }

        /// <summary>
        /// True when the bundles holding the asset are on the device.
        /// </summary>
        public bool HasAssetBundlesForAsset(string asset)
        {
            return GetDescriptionsForAssets(new[] { asset }).All(IsOnDevice);
        }

        /// <summary>
        /// The name of the first bundle holding the asset, or null.
        /// </summary>
        public string GetBundleName(string asset)
        {
            var description = GetDescriptionsForAssets(new[] { asset }).FirstOrDefault();
            return description != null ? description.Name : null;
        }

        public bool IsAssetDownloading(string asset)
        {
            return GetDescriptionsForAssets(new[] { asset }).Any(d => IsAssetBundleDownloading(d.Name));
        }

        public bool IsAssetBundleDownloading(string assetBundleName)
        {
            return assetBundleName != null && _downloads.ContainsKey(assetBundleName);
        }

        /// <summary>
        /// Bytes still to download for every bundle of the collection.
        /// </summary>
        public long GetDownloadSizeForAllAssets()
        {
            return GetDownloadSize(AllDescriptions);
        }

        public long GetDownloadSizeForAssets(IEnumerable<string> assets)
        {
            return GetDownloadSize(GetDescriptionsForAssets(assets));
        }

        public void DownloadAllAssetBundles(Action onDone, Action<string> onError, Action<float> onProgress = null)
        {
            Download(AllDescriptions, onDone, onError, onProgress);
        }

        public void DownloadAssetBundlesForAsset(string asset, Action onDone, Action<string> onError, Action<float> onProgress = null)
        {
            Download(GetDescriptionsForAssets(new[] { asset }), onDone, onError, onProgress);
        }

        public void DownloadAssetBundlesForAssets(IEnumerable<string> assets, Action onDone, Action<string> onError, Action<float> onProgress = null)
        {
            Download(GetDescriptionsForAssets(assets), onDone, onError, onProgress);
        }

        public void DownloadAssetBundlesWhere(Func<AssetBundleDescription, bool> predicate, Action onDone, Action<string> onError, Action<float> onProgress = null)
        {
            Download(AllDescriptions.Where(predicate), onDone, onError, onProgress);
        }

        /// <summary>
        /// Loads the asset from its bundle, loading the bundle first when needed. The bundle must
        /// be on the device.
        /// </summary>
        public AssetRequest LoadAssetAsync(string asset)
        {
            var bundle = LoadBundle(GetBundleName(asset));
            if (bundle == null)
            {
                _log.Error(() => "No asset bundle for " + asset);
                return null;
            }

            return new AssetRequest(bundle.LoadAssetAsync(asset));
        }

        /// <summary>
        /// Loads the scene once the bundle holding it is loaded; a scene in no bundle loads as a
        /// scene of the build.
        /// </summary>
        public AsyncOperation LoadSceneAsync(string scene, LoadSceneMode mode)
        {
            var bundleName = GetBundleName(scene);
            if (bundleName != null)
            {
                LoadBundle(bundleName);
            }

            return SceneManager.LoadSceneAsync(scene, mode);
        }

        /// <summary>
        /// unloadAllLoadedObjects also destroys the objects loaded from the bundle.
        /// </summary>
        public void UnloadAssetBundle(string assetBundleName, bool unloadAllLoadedObjects = false, Action onUnloaded = null)
        {
            AssetBundle bundle;
            if (assetBundleName != null && _loadedBundles.TryGetValue(assetBundleName, out bundle))
            {
                _loadedBundles.Remove(assetBundleName);
                bundle.Unload(unloadAllLoadedObjects);
            }

            if (onUnloaded != null)
            {
                onUnloaded();
            }
        }

        public void UnloadAllAssetBundles(bool unloadAllLoadedObjects, Action onUnloaded)
        {
            foreach (var bundle in _loadedBundles.Values)
            {
                bundle.Unload(unloadAllLoadedObjects);
            }

            _loadedBundles.Clear();

            if (onUnloaded != null)
            {
                onUnloaded();
            }
        }

        private IEnumerable<AssetBundleDescription> AllDescriptions
        {
            get { return _collection != null ? _collection.Descriptions : Enumerable.Empty<AssetBundleDescription>(); }
        }

        private IEnumerable<AssetBundleDescription> GetDescriptionsForAssets(IEnumerable<string> assets)
        {
            var names = new HashSet<string>(assets);
            return AllDescriptions.Where(d => d.Assets != null && d.Assets.Any(names.Contains)).ToList();
        }

        private bool IsOnDevice(AssetBundleDescription description)
        {
            return LoadAllAssetBundlesFromStreamingAssets || description.InStreamingAssets || description.Cached;
        }

        private long GetDownloadSize(IEnumerable<AssetBundleDescription> descriptions)
        {
            return descriptions.Where(d => !IsOnDevice(d)).Sum(d => d.Size);
        }

        private static string GetCachePath(string assetBundleName)
        {
            return Path.Combine(Application.persistentDataPath, BUNDLE_FOLDER, assetBundleName);
        }

        private string GetLocalPath(AssetBundleDescription description)
        {
            return LoadAllAssetBundlesFromStreamingAssets || description.InStreamingAssets
                ? Path.Combine(Application.streamingAssetsPath, BUNDLE_FOLDER, description.Name)
                : GetCachePath(description.Name);
        }

        private AssetBundle LoadBundle(string assetBundleName)
        {
            if (assetBundleName == null)
            {
                return null;
            }

            AssetBundle bundle;
            if (!_loadedBundles.TryGetValue(assetBundleName, out bundle))
            {
                var description = AllDescriptions.First(d => d.Name == assetBundleName);
                bundle = AssetBundle.LoadFromFile(GetLocalPath(description));
                if (bundle != null)
                {
                    _loadedBundles.Add(assetBundleName, bundle);
                }
            }

            return bundle;
        }

        /// <summary>
        /// Downloads the bundles not on the device, one request each; a bundle already downloading
        /// is waited for. onDone runs at once when nothing is missing, onError once if any fails.
        /// </summary>
        private void Download(IEnumerable<AssetBundleDescription> descriptions, Action onDone, Action<string> onError, Action<float> onProgress)
        {
            var missing = descriptions.Where(d => !IsOnDevice(d)).Distinct().ToList();
            if (missing.Count == 0)
            {
                if (onProgress != null)
                {
                    onProgress(1f);
                }

                onDone();
                return;
            }

            var finished = 0;
            var failed = new List<string>();

            foreach (var description in missing)
            {
                var name = description.Name;
                Action<bool> onFinished = success =>
                {
                    finished++;
                    if (!success)
                    {
                        failed.Add(name);
                    }

                    if (onProgress != null)
                    {
                        onProgress((float)finished / missing.Count);
                    }

                    if (finished < missing.Count)
                    {
                        return;
                    }

                    if (failed.Count == 0)
                    {
                        onDone();
                    }
                    else if (onError != null)
                    {
                        onError("Failed to download asset bundles: " + string.Join(", ", failed));
                    }
                };

                if (_downloads.ContainsKey(name))
                {
                    _downloads[name] += onFinished;
                }
                else
                {
                    _downloads[name] = onFinished;
                    DownloadBundle(description);
                }
            }
        }

        private void DownloadBundle(AssetBundleDescription description)
        {
            _log.Debug(() => "Download " + description.Name + " from " + description.Url);

            if (string.IsNullOrEmpty(description.Url))
            {
                FinishDownload(description, false);
                return;
            }

            new HTTPRequest(new Uri(description.Url), (request, response) =>
            {
                var success = response != null && response.IsSuccess;
                if (success)
                {
                    var path = GetCachePath(description.Name);
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                    File.WriteAllBytes(path, response.Data);
                    description.Cached = true;
                }

                FinishDownload(description, success);
            }).Send();
        }

        private void FinishDownload(AssetBundleDescription description, bool success)
        {
            if (!success)
            {
                _log.Error(() => "Failed to download asset bundle " + description.Name);
            }

            var callbacks = _downloads[description.Name];
            _downloads.Remove(description.Name);
            callbacks(success);
        }
    }
}
