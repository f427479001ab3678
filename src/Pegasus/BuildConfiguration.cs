using QuareTor.Sdk.Logging;
using UnityEngine;

namespace Pegasus
{
    /// <summary>
    /// The settings a build is made with: offline or against a server, the debug tools shown and
    /// where logs and errors go. The active configuration is the asset "BuildConfiguration" in
    /// Resources, loaded on first use.
    /// </summary>
    [CreateAssetMenu(fileName = "BuildConfiguration.asset", menuName = "Pegasus/BuildConfiguration")]
    public class BuildConfiguration : ScriptableObject
    {
        private const string ASSET_NAME = "BuildConfiguration";

        private static BuildConfiguration s_active;

        /// <summary>
        /// Runs the game against the server on the device instead of ServerEndpoint.
        /// </summary>
        public bool OfflineMode = true;
        public bool ShowDebugMenu = false;
        public bool ShowDebugFPS = false;

        public string ServerEndpoint = "127.0.0.1";
        public uint ServerPort = 9000;
        public string GameCode = "Pegasus";
        public string RuntimeServerVersion = "0.11.0";

        /// <summary>
        /// "host:port" that log entries are also sent to over UDP; empty sends none.
        /// </summary>
        public string LogUdpEndpoint = "";
        public LogLevel DefaultLogLevel = LogLevel.Info;

        public bool ErrorsToUnityAnalytics = false;
        public bool ErrorsToClientAnalytics = false;

        public static BuildConfiguration Active
        {
            get
            {
                if (s_active == null)
                {
                    s_active = Resources.Load<BuildConfiguration>(ASSET_NAME);
                }

                return s_active;
            }
        }
    }
}
