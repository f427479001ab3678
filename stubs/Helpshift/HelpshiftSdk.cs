// Stands in for the Helpshift customer-support SDK (its Unity plug-in): the FAQ screens and the
// support user id. There is no support service here, so a screen request is only logged and kept
// in LastScreen.
using UnityEngine;

namespace Helpshift
{
    public class HelpshiftSdk
    {
        private static HelpshiftSdk s_instance;

        /// <summary>
        /// Stand-in only: the last screen asked for ("FAQs" or "FAQ:&lt;id&gt;"), null before any.
        /// </summary>
        public string LastScreen { get; private set; }

        public string UserId { get; private set; }

        public bool Installed { get; private set; }

        public static HelpshiftSdk GetInstance()
        {
            if (s_instance == null)
            {
                s_instance = new HelpshiftSdk();
            }

            return s_instance;
        }

        public void Install(string apiKey, string domainName, string appId)
        {
            Installed = true;
        }

        public void Login(string userId)
        {
            UserId = userId;
        }

        public void ShowFAQs()
        {
            LastScreen = "FAQs";
            Debug.Log("Helpshift: FAQs");
        }

        public void ShowSingleFAQ(string faqId)
        {
            LastScreen = "FAQ:" + faqId;
            Debug.Log("Helpshift: FAQ " + faqId);
        }
    }
}
