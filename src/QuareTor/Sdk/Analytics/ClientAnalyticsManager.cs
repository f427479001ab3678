using System;
using System.Collections.Generic;
using System.IO;
using Brivatec.Sdk;
using QuareTor.Sdk.Containers;
using UnityEngine;

namespace QuareTor.Sdk.Analytics
{
    /// <summary>
    /// Collects client analytics events and sends them through the command pipeline. Events sent
    /// before a pipeline is set, or still unsent when the game quits, are kept in a cache file and
    /// go out with the next FlushCache.
    /// </summary>
    public class ClientAnalyticsManager
    {
        private const string CACHE_FILE = "ClientAnalyticsCache.bin";

        private static ClientAnalyticsManager s_instance;

        private readonly ConcurrentQueue<ClientAnalyticsEvent> _queue = new ConcurrentQueue<ClientAnalyticsEvent>();
        private readonly List<byte[]> _unsent = new List<byte[]>();
        private CommandPipeline _pipeline;

        public static ClientAnalyticsManager Instance
        {
            get
            {
                if (s_instance == null)
                {
                    s_instance = new ClientAnalyticsManager();
                }

                return s_instance;
            }
        }

        private static string CachePath
        {
            get { return Path.Combine(Application.persistentDataPath, CACHE_FILE); }
        }

        /// <summary>
        /// Writes the events not yet sent to the cache file and drops the instance.
        /// </summary>
        public static void Deinit()
        {
            if (s_instance == null)
            {
                return;
            }

            s_instance.Collect();
            if (s_instance._unsent.Count > 0)
            {
                using (var writer = new BinaryWriter(File.Open(CachePath, FileMode.Append)))
                {
                    foreach (var package in s_instance._unsent)
                    {
                        writer.Write(package.Length);
                        writer.Write(package);
                    }
                }
            }

            s_instance = null;
        }

        public void SetCommandPipeline(CommandPipeline pipeline)
        {
            _pipeline = pipeline;
        }

        /// <summary>
        /// A new event for the current session. It goes out once its Send is called.
        /// </summary>
        public ClientAnalyticsEvent CreateEvent(string name)
        {
            var analyticsEvent = new ClientAnalyticsEvent();
            analyticsEvent.Init(name, DateTime.UtcNow, _queue, _pipeline != null ? _pipeline.SessionToken : null);
            return analyticsEvent;
        }

        /// <summary>
        /// Hands the cached events of earlier runs to the pipeline, which sends them once
        /// connected, and calls back at once.
        /// </summary>
        public void FlushCache(Action onFlushed)
        {
            if (File.Exists(CachePath))
            {
                using (var reader = new BinaryReader(File.OpenRead(CachePath)))
                {
                    while (reader.BaseStream.Position < reader.BaseStream.Length)
                    {
                        _unsent.Add(reader.ReadBytes(reader.ReadInt32()));
                    }
                }

                File.Delete(CachePath);
            }

            Send();
            onFlushed();
        }

        /// <summary>
        /// Called every frame: sends the events queued since the last call.
        /// </summary>
        public void Update()
        {
            Collect();
            Send();
        }

        private void Collect()
        {
            ClientAnalyticsEvent analyticsEvent;
            while (_queue.TryDequeue(out analyticsEvent))
            {
                _unsent.Add(analyticsEvent.Finish());
            }
        }

        private void Send()
        {
            if (_pipeline == null || _unsent.Count == 0)
            {
                return;
            }

            _pipeline.SendClientAnalytics(new List<byte[]>(_unsent), null);
            _unsent.Clear();
        }
    }
}
