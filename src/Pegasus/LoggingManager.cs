/*
 * Turns on error reporting when the app starts, passes analytics a tick every frame, and shuts
 * analytics down when the app quits.
 */
using UnityEngine;
using QuareTor.Sdk.Analytics;

namespace Pegasus
{
    public class LoggingManager : MonoBehaviour
    {

        void Awake()
        {

            // Each reporter starts only in a player build that is not offline and has that
            // reporter enabled in the active build configuration.
            if (BuildConfiguration.Active.ErrorsToUnityAnalytics
                && !Application.isEditor
                && !BuildConfiguration.Active.OfflineMode)
            {
                ErrorsToUnityAnalytics.StartLogging();
            }

            if (BuildConfiguration.Active.ErrorsToClientAnalytics
                && !Application.isEditor
                && !BuildConfiguration.Active.OfflineMode)
            {
                ErrorsToClientAnalytics.StartLogging();
            }
        }

        void Update()
        {
            // ClientAnalyticsManager gets its per-frame tick from here.
            ClientAnalyticsManager.Instance.Update();
        }

        void OnApplicationQuit()
        {
            ClientAnalyticsManager.Deinit();
        }
    }
}
