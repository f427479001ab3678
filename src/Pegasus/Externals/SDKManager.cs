using System.Collections.Generic;
using QuareTor.Sdk.Analytics;
using QuareTor.Sdk.Core;

namespace Pegasus.Externals
{
    /// <summary>
    /// Passes game events and the user ids issued for the outside services (Helpshift, Leanplum,
    /// Adjust) on to those services. Only Helpshift has an SDK in the game; the other ids are kept.
    /// </summary>
    public class SDKManager
    {
        private static SDKManager s_instance;

        private readonly Dictionary<string, string> _userIds = new Dictionary<string, string>();

        public static SDKManager Instance
        {
            get
            {
                if (s_instance == null)
                {
                    s_instance = new SDKManager();
                }

                return s_instance;
            }
        }

        public void SetUserIdService(string userId, string serviceName)
        {
            _userIds[serviceName] = userId;

            if (serviceName == "Helpshift")
            {
                SingletonMonoBehaviour<HelpshiftManager>.Instance.SetUserId(userId);
            }
        }

        public void TutorialCompleted()
        {
            ClientAnalyticsManager.Instance.CreateEvent("TutorialCompleted").Send();
        }
    }
}
