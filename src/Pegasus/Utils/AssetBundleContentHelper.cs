/*
 * Builds the asset bundle collection for the current device platform through chained callbacks. It
 * finds the collection URL in content, downloads and parses its JSON, then loads the platform's
 * AssetBundle content entries. Unless all bundles come from streaming assets, it also fills in
 * each description's download URL. A failure before the bundle list loads ends with
 * onCollection(null).
 */
using BestHTTP;

using Brivatec.Sdk;

using QuareTor.Sdk.AssetBundleManager;
using QuareTor.Sdk.Core;

using Pegasus.Model.Content;

using System.Collections.Generic;
using System.Linq;

using UnityEngine;

using AssetBundle = Pegasus.Model.Content.AssetBundle;
using AssetBundleCollection = QuareTor.Sdk.AssetBundleManager.AssetBundleCollection;
using System;

namespace Pegasus.Utils
{
	public static class AssetBundleContentHelper
	{
		public static void LoadCollection(CommandPipeline pipeline, Action<AssetBundleCollection> onCollection)
		{
			// Every platform other than the iPhone player, including the editor, is treated as
			// Android.
			string platform = Application.platform == RuntimePlatform.IPhonePlayer ? "iOS" : "Android";
			GetCollectionUrl(pipeline, platform, (collectionUrl) =>
			{
				DownloadCollection(collectionUrl, (collection) =>
				{
					if (collection == null)
					{
						onCollection.Invoke(null);
						return;
					}

					GetAssetBundles(pipeline, platform, (contentBundles) =>
					{
						if (!AssetBundleManager.Instance.LoadAllAssetBundlesFromStreamingAssets)
						{
							InjectAssetBundleUrls(pipeline, collection, contentBundles);
						}

						onCollection.Invoke(collection);
					});
				});
			});
		}

		private static void GetCollectionUrl(CommandPipeline pipeline, string platform, Action<string> onUrl)
		{
			pipeline.LoadContent("AssetBundleCollection", false, (Pegasus.Model.Content.AssetBundleCollection[] items) =>
			{
				foreach (Pegasus.Model.Content.AssetBundleCollection item in items)
				{
					if (item.Platform == platform)
					{
						// The first entry that matches the platform wins. If none matches, null is
						// passed, which DownloadCollection turns into a null collection.
						onUrl.Invoke(pipeline.ResolveCdnUrl(item.CollectionUrl));
						return;
					}
				}

				onUrl.Invoke(null);
			});
		}

		private static void GetAssetBundles(CommandPipeline pipeline, string platform, Action<List<AssetBundle>> onContentBundles)
		{
			pipeline.LoadContent(nameof(AssetBundle), false, (AssetBundle[] items) =>
			{
				List<AssetBundle> list = new List<AssetBundle>();
				foreach (AssetBundle item in items)
				{
					if (item.Platform == platform)
					{
						list.Add(item);
					}
				}
				onContentBundles.Invoke(list);
			});

		}

		private static AssetBundleCollection InjectAssetBundleUrls(CommandPipeline pipeline, AssetBundleCollection assetBundleCollection,
			List<AssetBundle> contentBundles)
		{
			foreach (var description in assetBundleCollection.Descriptions)
			{
				// Descriptions shipped in streaming assets keep their existing Url.
				if (description.InStreamingAssets)
				{
					continue;
				}

				// Bundles are matched by name and the first match wins. When there is no match,
				// the description's Url is left as it was and only an error is logged.
				var contentBundle = contentBundles.FirstOrDefault(b => b.Name == description.Name);
				if (contentBundle != null)
				{
					description.Url = pipeline.ResolveCdnUrl(contentBundle.AssetBundleUrl);
				}
				else
				{
					Debug.LogError("Missing asset bundle " + description.Name);
				}
			}

			// Changes the collection in place; the caller ignores the returned reference.
			return assetBundleCollection;
		}

		private static void DownloadCollection(string collectionUrl, Action<AssetBundleCollection> onCollection)
		{
			if (string.IsNullOrEmpty(collectionUrl))
			{
				onCollection.Invoke(null);
				return;
			}

			new HTTPRequest(new Uri(collectionUrl), (req, resp) =>
			{
				// A missing response or a non-success status gives null rather than an exception.
				if (resp == null || !resp.IsSuccess)
				{
					onCollection.Invoke(null);
					return;
				}

				onCollection.Invoke(JsonUtility.FromJson<AssetBundleCollection>(resp.DataAsText));
			}).Send();
		}
	}
}
