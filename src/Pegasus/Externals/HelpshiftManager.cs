using Helpshift;
using QuareTor.Sdk.Core;
using Pegasus.Model;

namespace Pegasus.Externals
{
    /// <summary>
    /// The game's entry to the Helpshift support SDK: the FAQ list from the settings screen and a
    /// single FAQ for a known case (e.g. a network error), found through GameManager.HelpShiftConfig.
    /// </summary>
    public class HelpshiftManager : SingletonMonoBehaviour<HelpshiftManager>
    {
        private HelpshiftSdk _sdk;

        private HelpshiftSdk Sdk
        {
            get
            {
                if (_sdk == null)
                {
                    _sdk = HelpshiftSdk.GetInstance();
                    _sdk.Install("", "", "");
                }

                return _sdk;
            }
        }

        public void SetUserId(string userId)
        {
            Sdk.Login(userId);
        }

        public void ShowFAQs()
        {
            Sdk.ShowFAQs();
        }

        /// <summary>
        /// Shows the FAQ configured for the id; an id without a row shows the FAQ list.
        /// </summary>
        public void ShowFAQ(string configId)
        {
            HelpshiftConfigList config = SingletonMonoBehaviour<GameManager>.Instance.HelpShiftConfig;
            HelpshiftConfig row = config != null ? config.Find(item => item.Id == configId) : null;
            if (row == null || string.IsNullOrEmpty(row.HelpshiftFaqId))
            {
                Sdk.ShowFAQs();
                return;
            }

            Sdk.ShowSingleFAQ(row.HelpshiftFaqId);
        }
    }
}
