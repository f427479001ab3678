/*
 * Wraps a Unity AssetBundleRequest so callers can poll its asset, progress and completion, or
 * yield on it in a coroutine until loading finishes.
 */
using System;
using System.Collections;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary> Асинхронный запрос ассета.
/// </summary>

namespace QuareTor.Sdk.AssetBundleManager
{
    public class AssetRequest : IEnumerator
    {
        private readonly AssetBundleRequest _request;

        public AssetRequest(AssetBundleRequest request)
        {
            _request = request;
        }

        public Object Asset => _request.asset;
        public Object[] AllAssets => _request.allAssets;
        public bool IsDone => _request.isDone;
        public float Progress => _request.progress;

        /// <summary>
        /// Returning true while the request is unfinished makes a coroutine that yields this object
        /// wait one frame per step until isDone turns true; Current stays null.
        /// </summary>
        public bool MoveNext()
        {
            return !_request.isDone;
        }

        public void Reset()
        {
            throw new NotSupportedException();
        }

        public object Current { get; private set; }
    }
}
