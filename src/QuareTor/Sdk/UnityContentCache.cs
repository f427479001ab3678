using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using QuareTor.Sdk.Logging;
using UnityEngine;

namespace QuareTor.Sdk
{
    /// <summary>
    /// Keeps downloaded content of one content type on disk, at most maxItems entries; the least
    /// recently used entry goes first. Files live in persistentDataPath/ContentCache/type, with an
    /// index.json listing each entry's id (content path), url, checksum and last use.
    /// </summary>
    public class UnityContentCache
    {
        private const string INDEX_FILE = "index.json";
        private const string VERSION_FILE = "version.txt";

        private static readonly ILog _log = LogManager.GetLogger<UnityContentCache>();

        private readonly string _directory;
        private readonly int _maxItems;
        private readonly List<Entry> _entries;

        public UnityContentCache(string type, int maxItems)
        {
            _maxItems = maxItems;
            _directory = Path.Combine(RootDirectory, ToFileName(type));
            Directory.CreateDirectory(_directory);

            var indexPath = Path.Combine(_directory, INDEX_FILE);
            _entries = File.Exists(indexPath)
                ? JsonConvert.DeserializeObject<List<Entry>>(File.ReadAllText(indexPath))
                : new List<Entry>();
        }

        private static string RootDirectory
        {
            get { return Path.Combine(Application.persistentDataPath, "ContentCache"); }
        }

        /// <summary>
        /// Empties every cache when the app version differs from the one the caches were written
        /// by.
        /// </summary>
        public static void CheckVersion(string appVersion)
        {
            var versionPath = Path.Combine(RootDirectory, VERSION_FILE);
            if (File.Exists(versionPath) && File.ReadAllText(versionPath) == appVersion)
            {
                return;
            }

            _log.Info(() => "Content cache cleared for version " + appVersion);

            if (Directory.Exists(RootDirectory))
            {
                Directory.Delete(RootDirectory, true);
            }

            Directory.CreateDirectory(RootDirectory);
            File.WriteAllText(versionPath, appVersion);
        }

        /// <summary>
        /// The checksums of the entries stored under the content path.
        /// </summary>
        public List<byte[]> GetChecksums(string path)
        {
            return _entries
                .Where(e => e.Id == path && e.Checksum != null)
                .Select(e => FromHex(e.Checksum))
                .ToList();
        }

        /// <summary>
        /// Null when no entry has the checksum.
        /// </summary>
        public byte[] GetContent(byte[] checksum)
        {
            if (checksum == null)
            {
                return null;
            }

            var hex = ToHex(checksum);
            return Read(_entries.Find(e => e.Checksum == hex));
        }

        /// <summary>
        /// Null when nothing was stored from the url.
        /// </summary>
        public byte[] GetContentByUrl(string url)
        {
            return Read(_entries.Find(e => e.Url != null && e.Url == url));
        }

        /// <summary>
        /// Stores the data as the entry of its checksum, or of its url when it has no checksum.
        /// </summary>
        public void SetContent(string id, string url, byte[] checksum, byte[] data)
        {
            var hex = checksum != null ? ToHex(checksum) : null;
            var entry = hex != null
                ? _entries.Find(e => e.Checksum == hex)
                : _entries.Find(e => e.Checksum == null && e.Url == url);

            if (entry == null)
            {
                entry = new Entry
                {
                    Checksum = hex,
                    File = Guid.NewGuid().ToString("N")
                };
                _entries.Add(entry);
            }

            entry.Id = id;
            entry.Url = url;
            entry.LastUsed = DateTime.UtcNow.Ticks;

            // The folder may have been removed with the persistent data since this cache was made.
            Directory.CreateDirectory(_directory);
            File.WriteAllBytes(Path.Combine(_directory, entry.File), data);

            while (_entries.Count > _maxItems)
            {
                var oldest = _entries.OrderBy(e => e.LastUsed).First();
                _entries.Remove(oldest);
                File.Delete(Path.Combine(_directory, oldest.File));
            }

            SaveIndex();
        }

        private byte[] Read(Entry entry)
        {
            if (entry == null)
            {
                return null;
            }

            var path = Path.Combine(_directory, entry.File);
            if (!File.Exists(path))
            {
                _entries.Remove(entry);
                SaveIndex();
                return null;
            }

            entry.LastUsed = DateTime.UtcNow.Ticks;
            SaveIndex();
            return File.ReadAllBytes(path);
        }

        private void SaveIndex()
        {
            Directory.CreateDirectory(_directory);
            File.WriteAllText(Path.Combine(_directory, INDEX_FILE), JsonConvert.SerializeObject(_entries));
        }

        /// <summary>
        /// Content types such as "AssetBundle[]" hold characters that are not safe in a folder name.
        /// </summary>
        private static string ToFileName(string type)
        {
            foreach (var c in Path.GetInvalidFileNameChars().Concat(new[] { '[', ']' }))
            {
                type = type.Replace(c, '_');
            }

            return type;
        }

        private static string ToHex(byte[] data)
        {
            return BitConverter.ToString(data).Replace("-", string.Empty).ToLowerInvariant();
        }

        private static byte[] FromHex(string hex)
        {
            var data = new byte[hex.Length / 2];
            for (int i = 0; i < data.Length; i++)
            {
                data[i] = Convert.ToByte(hex.Substring(i * 2, 2), 16);
            }

            return data;
        }

        private class Entry
        {
            public string Id;
            public string Url;
            public string Checksum;
            public string File;
            public long LastUsed;
        }
    }
}
