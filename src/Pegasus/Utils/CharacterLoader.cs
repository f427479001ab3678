/*
 * Loads character prefabs out of asset bundles with coroutines and keeps them in a cache that
 * survives scene loads. The public entry points cut each id to its first four characters. Cached
 * prefabs are keyed by that short id, while the in-flight list holds asset names of the form
 * Character_{id}_Prefab. A request for an asset that is already loading waits until the name
 * leaves the in-flight list and then reads the cache. A load that fails hands callers
 * _characterNotFoundPrefab instead of null.
 */
using QuareTor.Sdk.AssetBundleManager;
using QuareTor.Sdk.Core;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Pegasus.Utils
{
    public class CharacterLoader : SingletonMonoBehaviour<CharacterLoader>
    {
        [SerializeField]
        private GameObject[] _characterPrefabs;
        [SerializeField]
        private GameObject _characterNotFoundPrefab;
        [SerializeField]
        private bool _useRandomModelsInsteadIfNotFound;

        /// <summary>
        /// Short id to loaded prefab. Both coroutines fill it, and only ClearCache empties it.
        /// </summary>
        private Dictionary<string, GameObject> _characterCache = new Dictionary<string, GameObject>();
        /// <summary>
        /// Asset names, not raw ids, of loads in progress. A name stays here until its load ends,
        /// and other coroutines poll this list to wait for it.
        /// </summary>
        private List<string> _characterLoadsOngoing = new List<string>();

        public GameObject[] CharacterPrefabs
        {
            get { return _characterPrefabs; }
            set
            {
                if (_characterPrefabs != value)
                {
                    _characterPrefabs = value;
                }
            }
        }

        /// <summary>
        /// Keeps the loader and its cache alive across scene changes.
        /// </summary>
        void Awake()
        {
            DontDestroyOnLoad(gameObject);
        }

        /// <summary>
        /// A cache hit calls back at once, in the same step it was started. Otherwise exactly one
        /// coroutine per asset name downloads and loads the prefab, and the others wait in the else
        /// branch.
        /// </summary>
        IEnumerator AssetLoad(string characterId, Action<GameObject> callback)
        {
            string asset = String.Format("Character_{0}_Prefab", characterId);

            if (_characterCache.ContainsKey(characterId))
            {
                callback(_characterCache[characterId]);
                yield break;
            }

            if (!_characterLoadsOngoing.Contains(asset))
            {
                _characterLoadsOngoing.Add(asset);

                bool downloading = true;
                bool failed = false;
                
                // An asset the manager does not know is treated as a failed download, so no
                // download is started for it.
                if (AssetBundleManager.Instance.HasAsset(asset))
                {
                    AssetBundleManager.Instance.DownloadAssetBundlesForAsset(asset, () => { downloading = false; }, error => { Debug.LogError(error); failed = true; downloading = false; });
                }
                else
                {
                    downloading = false;
                    failed = true;
                    Debug.LogErrorFormat("Could not find character '{0}' from AssetBundle collection", asset);
                }

                // Polls once per frame until either download callback clears the flag.
                while (downloading) { yield return null; }

                GameObject character = null;

                if (!failed)
                {
                    var request = AssetBundleManager.Instance.LoadAssetAsync(asset);
                    yield return request;
                    character = request.Asset as GameObject;

                    // The bundle name is the lowercase form character_{id}, and it is unloaded
                    // right after the prefab has been taken from it.
                    AssetBundleManager.Instance.UnloadAssetBundle(String.Format("character_{0}", characterId));
                }

                // A null here, from a failed download or an asset that is not a GameObject, is not
                // cached, so a later request tries the download again.
                if (character != null)
                {
                    _characterCache.Add(characterId, character);
                    callback(character);
                }
                else
                {
                    callback(_characterNotFoundPrefab);
                }

                // Removing the name releases any coroutines waiting in the else branch below.
                _characterLoadsOngoing.Remove(asset);
            }
            else
            {
                // Waits for the other load, then reads its result from the cache. If that load
                // failed, the fallback prefab is used.
                while (_characterLoadsOngoing.Contains(asset)) { yield return null; }

                GameObject cachedCharacter;
                callback(_characterCache.TryGetValue(characterId, out cachedCharacter) ? cachedCharacter : _characterNotFoundPrefab);
            }
        }

        /// <summary>
        /// Splits the distinct ids into those loaded here and those already loading elsewhere. For
        /// example, ["ab12","ab12","cd34"] with cd34 in flight gives rawIds ["ab12"], characterIds
        /// ["Character_ab12_Prefab"] and downloadingIds ["cd34"].
        /// </summary>
        IEnumerator LoadCharactersToCache(string[] characters, Action<bool> done)
        {
            string[] rawIds = characters.Distinct().Where(x => !_characterLoadsOngoing.Contains(String.Format("Character_{0}_Prefab", x))).ToArray();
            string[] characterIds = rawIds.Select(x => String.Format("Character_{0}_Prefab", x)).ToArray();
            string[] downloadingIds = characters.Distinct().Except(rawIds).ToArray();
            // Marks this batch as in flight so that AssetLoad and other batches wait on it instead
            // of loading it again.
            AddToDownloadingCharacters(characterIds);

            bool failed = false;
            bool downloading = true;

            AssetBundleManager.Instance.DownloadAssetBundlesForAssets(characterIds, () => { downloading = false; failed = false; }, error => { downloading = false; failed = true; Debug.LogError(error); });

            while (downloading) { yield return null; }

            // One failed download fails the whole batch, so every name in it is unmarked before
            // false is reported.
            if (failed)
            {
                RemoveFromDownloadingCharacters(characterIds);
                done(false);
                yield break;
            }

            for (int i = 0; i < characterIds.Length; i++)
            {
                var request = AssetBundleManager.Instance.LoadAssetAsync(characterIds[i]);
                yield return request;
                // Each name is unmarked as soon as its own load finishes, which lets waiters for
                // it continue before the rest of the batch is done.
                _characterLoadsOngoing.Remove(characterIds[i]);

                GameObject character = request.Asset as GameObject;

                if (character == null)
                {
                    RemoveFromDownloadingCharacters(characterIds);
                    done(false);
                    Debug.LogErrorFormat("Received invalid asset for '{0}'", characterIds[i]);
                    yield break;
                }

                // Entries added here are keyed by raw id, as in
                // AssetLoad.
                _characterCache[rawIds[i]] = character;

                // Indexes rawIds by i, which lines up with characterIds, its asset names.
                AssetBundleManager.Instance.UnloadAssetBundle(String.Format("character_{0}", rawIds[i]));
            }

            // Waits for loads started elsewhere. Each one only counts if it finished with an entry
            // in the cache.
            for (int i = 0; i < downloadingIds.Length; i++)
            {
                while (_characterLoadsOngoing.Contains(String.Format("Character_{0}_Prefab", downloadingIds[i]))) { yield return null; }

                if (!_characterCache.ContainsKey(downloadingIds[i]))
                {
                    done(false);
                    yield break;
                }
            }

            // True is reported only when every distinct id in the request is now cached.
            done(true);
        }

        /// <summary>
        /// Adds each name at most once, so a batch with repeats still leaves a single entry per
        /// name.
        /// </summary>
        private void AddToDownloadingCharacters(string[] characterIds)
        {
            for(int i = 0; i < characterIds.Length; i++)
            {
                if (!_characterLoadsOngoing.Contains(characterIds[i]))
                {
                    _characterLoadsOngoing.Add(characterIds[i]);
                }
            }

        }

        private void RemoveFromDownloadingCharacters(string[] characterIds)
        {
            for (int i = 0; i < characterIds.Length; i++)
            {
                if (_characterLoadsOngoing.Contains(characterIds[i]))
                {
                    _characterLoadsOngoing.Remove(characterIds[i]);
                }
            }
        }

        /// <summary>
        /// Later requests download again. Loads in progress are left alone and may still add
        /// entries afterwards.
        /// </summary>
        public void ClearCache()
        {
            _characterCache.Clear();
        }
        
        /// <summary>
        /// Returns the fixed string "Android" on every platform.
        /// </summary>
        public static string GetPlatformName()
        {
            return "Android";
        }


        /// <summary>
        /// Only the first four characters identify the character, so "ab12_sword" loads "ab12". An
        /// id shorter than four characters makes Substring throw.
        /// </summary>
        public void LoadCharacter(string characterId, Action<GameObject> callback)
        {
            string characterIdWithoutItems = characterId.Substring(0, 4);
            StartCoroutine(AssetLoad(characterIdWithoutItems, callback));
        }

        /// <summary>
        /// Each entry is cut to four characters, so "ab12_a" and "ab12_b" collapse into a single
        /// load. done receives false if any character fails.
        /// </summary>
        public void CacheCharacters(string[] characters, Action<bool> done)
        {
            StartCoroutine(LoadCharactersToCache(characters.Select(x => x.Substring(0, 4)).ToArray(), done));
        }

        /// <summary>
        /// Waits half a second of scaled game time before handing go to callback.
        /// </summary>
        IEnumerator LoadingReady(Action<GameObject> callback, GameObject go)
        {
            yield return new WaitForSeconds(0.5f);
            callback(go);
        }
    }   
}
