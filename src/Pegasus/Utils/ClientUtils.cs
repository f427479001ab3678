/*
 * Reads a StreamingAssets file into a byte array synchronously by building its absolute path and
 * waiting on a WWW request until it finishes, throwing if the request reports an error.
 */
using UnityEngine;
using UnityEngine.Networking;

using System;

namespace Pegasus.Utils
{
	public class ClientUtils
	{
		public static byte[] LoadFileFromStreamingAssets(string relativeFilePath)
		{
			byte[] result = null;

			string absoluteFilePath = System.IO.Path.Combine(Application.streamingAssetsPath, relativeFilePath);
			result = DownloadFromStreamingAssets(absoluteFilePath);

			return result;
        }

		private static byte[] DownloadFromStreamingAssets(string streamingAssetsPath)
		{
			WWW www = new WWW(streamingAssetsPath);

			// Loops on the calling thread until the request is done, so the caller is blocked for
			// the whole read.
			while(!www.isDone) { www.MoveNext(); }

			if(!String.IsNullOrEmpty(www.error))
			{
				throw new Exception("Failed to load " + streamingAssetsPath + ":" + www.error);
			}

			return www.bytes;
		}
    }
}
