// Stands in for the Helpshift customer-support SDK (its Unity plug-in): install, login and the FAQ
// screens. There is no support service here, so install and login do nothing and a screen request
// is only logged.
using UnityEngine;

namespace Helpshift
{
    public class HelpshiftSdk
    {
        private static HelpshiftSdk s_instance;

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
        }

        public void Login(string userId)
        {
        }

        public void ShowFAQs()
        {
            Debug.Log("Helpshift: FAQs");
        }

        public void ShowSingleFAQ(string faqId)
        {
            Debug.Log("Helpshift: FAQ " + faqId);
        }
    }
}
