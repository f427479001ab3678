/*
 * Provides one lazily loaded ScriptableObject per derived type T, fetched from an asset bundle
 * under the name of T. Loading runs as coroutines on the GameManager: LoadInstance downloads the
 * bundle if needed, loads the asset, unloads the bundle, calls OnInit and marks the state Loaded.
 * Instance starts a load and may return null in the meantime, while Async invokes its callback
 * once the object exists. Static fields are separate for each T.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using QuareTor.Sdk.AssetBundleManager;
using QuareTor.Sdk.Core;

namespace Pegasus.Utils
{
	public class AssetHolderBundle<T> : ScriptableObject where T : AssetHolderBundle<T>
	{
		private static string s_bundleName = null;
		public enum InstanceState
		{
			NotLoaded,
			Loading,
			Loaded
		}

		/// <summary>
		/// NotLoaded both before any load and after a failed one, so a later call can try again.
		/// </summary>
		private static InstanceState s_instanceState = InstanceState.NotLoaded;
		private static T s_instance = default(T);
		public static T Instance
		{
			get
			{
				// Callers that need a non-null object should use Async instead.
				if (s_instance == null)
				{
					// Starts the loading coroutine in the background; the instance stays null
					// until the download and load have finished.
					SingletonMonoBehaviour<GameManager>.Instance.StartCoroutine(LoadInstance());
				}

				return s_instance;
			}
		}

		public static string GetAssetName()
		{
			if (string.IsNullOrEmpty(s_bundleName))
			{
				s_bundleName = string.Format("{0}", typeof(T).Name);
			}

			return s_bundleName;
		}

		public static void PreloadInstance()
		{
			if (s_instance == null)
			{
				SingletonMonoBehaviour<GameManager>.Instance.StartCoroutine(LoadInstance());
			}
		}

		private static IEnumerator LoadInstance()
		{
			s_instanceState = InstanceState.Loading;

			string asset = GetAssetName();

			bool downloading = true;
			bool failed = false;
			if (AssetBundleManager.Instance.HasAsset(asset))
			{
				// If a download for this asset is already running, it is waited on by polling its
				// bundle each frame instead of starting another.
				if (AssetBundleManager.Instance.IsAssetDownloading(asset))
				{
					yield return null;

					string assetBundleName = AssetBundleManager.Instance.GetBundleName(asset);
					while (AssetBundleManager.Instance.IsAssetBundleDownloading(assetBundleName))
					{
						yield return null;
					}

					downloading = false;
				}
				else
				{
					AssetBundleManager.Instance.DownloadAssetBundlesForAsset(asset, () =>
					{
						downloading = false;
					},
					error =>
					{
						Debug.LogError(error);
						failed = true;
						downloading = false;
					}, null);
				}
			}
			else
			{
				downloading = false;
				failed = true;
				Debug.LogError(string.Format("{0} is missing from the AssetBundleCollection! Make sure the holder is included in the asset bundles!", asset));
			}

			while (downloading)
			{
				yield return null;
			}

			if (!failed)
			{
				AssetRequest request = AssetBundleManager.Instance.LoadAssetAsync(asset);
				yield return request;

				// The as cast gives null when the loaded asset is not a T.
				s_instance = (request.Asset as T);

				AssetBundleManager.Instance.UnloadAssetBundle(AssetBundleManager.Instance.GetBundleName(GetAssetName()), false, () =>
				{
				});

				Debug.LogWarningFormat("Loaded instance of '{0}'", GetAssetName());

				s_instance.OnInit();

				yield return null;
				yield return null;


				// Set two frames after OnInit; s_instance is already non-null before this point.
				s_instanceState = InstanceState.Loaded;
			}
			else
			{
				s_instanceState = InstanceState.NotLoaded;
			}
		}

		public virtual void OnInit()
		{
		}

		public static void Async(Action<T> callback)
		{
			if (s_instance != null)
			{
				callback.Invoke(s_instance);
			}
			else
			{
				SingletonMonoBehaviour<GameManager>.Instance.StartCoroutine(AsyncCallbackCoroutine(callback));
			}
		}

		private static IEnumerator AsyncCallbackCoroutine(Action<T> callback)
		{
			if (s_instanceState == InstanceState.NotLoaded)
			{
				// Runs the load inside this coroutine and continues when it finishes.
				yield return LoadInstance();
			}
			else
			{
				yield return null;
				yield return null;
				// Waits two frames, then waits for as long as another load is still Loading.
				while (s_instanceState == InstanceState.Loading)
				{
					yield return null;
				}
			}

			// After a failed load, the callback is never invoked.
			if (s_instance != null)
			{
				callback.Invoke(s_instance);
			}
		}
	}
}
