/*
 * Stores settings as a ScriptableObject asset, and resolves the same DatabaseFile name under the
 * streaming assets folder and under the persistent data folder.
 */
using System.IO;
using UnityEngine;

namespace Pegasus.Content
{
    [System.Serializable]
    public class GedSettings : ScriptableObject
    {
        public string WorksheetId;
        public string DataClassFile;
        public string Namespace;
        public string DatabaseFile;
        public string DatabaseFileModel;
        public string OfflineGEDPath;

        public string DatabaseFileFullPath => Path.Combine(Application.streamingAssetsPath, DatabaseFile);
        public string DatabaseClientPath => Path.Combine(Application.persistentDataPath, DatabaseFile);
    }
}
