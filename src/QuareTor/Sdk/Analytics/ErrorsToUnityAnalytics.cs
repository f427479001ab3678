using System.Collections.Generic;
using UnityEngine;

namespace QuareTor.Sdk.Analytics
{
    /// <summary>
    /// Reports every error and exception the game logs as a Unity Analytics custom event.
    /// </summary>
    public static class ErrorsToUnityAnalytics
    {
        private static bool s_logging;

        public static void StartLogging()
        {
            if (s_logging)
            {
                return;
            }

            s_logging = true;
            Application.logMessageReceived += OnLogMessage;
        }

        private static void OnLogMessage(string condition, string stackTrace, LogType type)
        {
            if (type != LogType.Error && type != LogType.Exception)
            {
                return;
            }

            UnityEngine.Analytics.Analytics.CustomEvent("Error", new Dictionary<string, object>
            {
                { "LogType", type.ToString() },
                { "Message", condition }
            });
        }
    }
}
