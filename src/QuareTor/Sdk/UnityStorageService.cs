/*
 * Saves and loads model byte arrays as files named Model{id}.txt in
 * Application.persistentDataPath. LoadModel and GetModelPath are static, so other services such as
 * UnityBrokerService can read models without an instance.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Brivatec.Sdk;
using Brivatec.Sdk.Serializers;
using QuareTor.Sdk.Logging;

namespace QuareTor.Sdk
{
    public class UnityStorageService : ISaveContext
    {
        private readonly ILog _log = LogManager.GetLogger<UnityStorageService>();
        public UnityStorageService(ILoggingService loggingService)
        {
            LoggingService = loggingService;
        }

        public ILoggingService LoggingService { get; private set; }

        public void SaveModel(byte[] data)
        {
            // Saves under the empty id, which is the path Model.txt.
            SaveModel(string.Empty, data);
        }

        public void SaveModel(string id, byte[] data)
        {
            var path = GetModelPath(id);
            _log.Trace(() => $"SaveModel {path}");
            File.WriteAllBytes(path, data);
        }

        public void SaveSupportView(Dictionary<string, string> metadata)
        {
            // Only logs the metadata; nothing is written.
            _log.Trace(() => $"Saving metadata for support {metadata}");
        }

        public static byte[] LoadModel(string id)
        {
            var path = GetModelPath(id);
            if (File.Exists(path))
            {
                var data = File.ReadAllBytes(path);
                return data;
            }

            // A missing file gives an empty array rather than null.
            return new byte[0];
        }

        public static string GetModelPath(string id)
        {
            return Application.persistentDataPath + "/Model" + id + ".txt";
        }

        public static void ClearClientStorage()
        {
            // A null id concatenates the same way as an empty id, so this deletes the file written
            // by the parameterless SaveModel.
            File.Delete(GetModelPath(null));
        }
    }
}
