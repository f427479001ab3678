using UnityEngine;

namespace QuareTor.Sdk.Analytics
{
    /// <summary>
    /// Reports every error and exception the game logs as a client analytics event.
    /// </summary>
    public static class ErrorsToClientAnalytics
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

            ClientAnalyticsManager.Instance.CreateEvent("Error")
                .AddProperty("LogType", type)
                .AddMessage(condition)
                .AddProperty("StackTrace", stackTrace)
                .Send();
        }
    }
}
