/*
 * Stores discoverable objects as serialized JSON files in Application.persistentDataPath, named
 * Discovery_{sink}_{id}.txt. In online mode every create, save and load does nothing, returning
 * false or null where a result is expected. Guid and string ids map to the same file.
 */
using System;
using System.IO;
using Brivatec.Sdk;
using Brivatec.Sdk.Serializers;
using QuareTor.Sdk;
using QuareTor.Sdk.Logging;
using UnityEngine;

namespace QuareTor.Sdk
{
    public class UnityDiscoveryService : IDiscoveryService
    {
        private ISerializer _serializer;
        private static readonly ILog _log = LogManager.GetLogger<UnityDiscoveryService>();

        /// <summary>
        /// Static, so the most recently constructed instance sets the mode for every instance and
        /// for the static LoadDiscoverable.
        /// </summary>
        private static bool _offline;

        public UnityDiscoveryService(bool offline)
        {
            _serializer = new JsonSerializer();
            _offline = offline;
        }

        #region IDiscoveryService

        public bool TryCreateDiscoverable(DiscoverySink sink, Guid id, IDiscoverable discoverable)
        {
            if (_offline)
            {
                return Create(sink, id.ToString(), discoverable);
            }

            return false;
        }

        public bool TryCreateDiscoverable(DiscoverySink sink, string id, IDiscoverable discoverable)
        {
            if (_offline)
            {
                return Create(sink, id, discoverable);
            }

            return false;
        }

        public void SaveDiscoverable(DiscoverySink sink, Guid id, IDiscoverable discoverable)
        {
            if (_offline)
            {
                Save(sink, id.ToString(), discoverable);
            }
        }

        public void SaveDiscoverable(DiscoverySink sink, string id, IDiscoverable discoverable)
        {
            if (_offline)
            {
                Save(sink, id, discoverable);
            }
        }

        #endregion //IDiscoveryService

        /// <summary>
        /// Refuses to overwrite and logs an error when the file already exists. The object is
        /// serialized before that check.
        /// </summary>
        private bool Create(DiscoverySink sink, string id, IDiscoverable discoverable)
        {
            var path = GetDiscoveryPath(sink, id);
            _log.Debug(() => $"Create discoverable: {path}");
            var data = _serializer.Serialize(discoverable);
            if (File.Exists(path))
            {
                _log.Error(() => $"Create discoverable failed: Already exists. Path: {path}");
                return false;
            }

            File.WriteAllBytes(path, data);
            return true;
        }

        /// <summary>
        /// Overwrites any existing file, unlike Create.
        /// </summary>
        private void Save(DiscoverySink sink, string id, IDiscoverable discoverable)
        {
            var path = GetDiscoveryPath(sink, id);
            _log.Debug(() => $"Save discoverable: {path}");
            var data = _serializer.Serialize(discoverable);
            File.WriteAllBytes(path, data);
        }

        /// <summary>
        /// Returns the raw file bytes, or null when offline or when the file does not exist.
        /// </summary>
        public static byte[] LoadDiscoverable(DiscoverySink sink, string id)
        {
            if (_offline)
            {
                var path = GetDiscoveryPath(sink, id);
                _log.Debug(() => $"Load discoverable: {path}");
                if (File.Exists(path))
                {
                    return File.ReadAllBytes(path);
                }

                _log.Warn(() => $"No discovery at path: '{path}'");
            }

            return null;
        }

        /// <summary>
        /// Clear all discoverables owned by the player
        /// </summary>
        public static void ClearAllPlayerDiscoverables()
        {
            var prefix = FormatSinkForPath(DiscoverySink.Player);
            var files = Directory.GetFiles(Application.persistentDataPath, prefix + "*");

            foreach (var objectType in files)
            {
                var path = objectType;
                _log.Info(() => $"Deleting discoverable: {path}");
                File.Delete(path);
            }
        }

        private static string GetDiscoveryPath(DiscoverySink sink, string id)
        {
            // For example, sink Player and id abc give
            // {persistentDataPath}/Discovery_Player_abc.txt.
            return Application.persistentDataPath + $"/{FormatSinkForPath(sink)}_{id}" + ".txt";
        }

        private static string FormatSinkForPath(DiscoverySink sink)
        {
            // Interpolating the enum writes its member name.
            return $"Discovery_{sink}";
        }
    }
}
