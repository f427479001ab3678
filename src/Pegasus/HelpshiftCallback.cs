using System;
using QuareTor.Sdk.Core;

namespace Pegasus
{
    /// <summary>
    /// Receives the support service's reports of unread support messages and passes the count on
    /// to the screens that show it (the settings badges).
    /// </summary>
    public class HelpshiftCallback : SingletonMonoBehaviour<HelpshiftCallback>
    {
        private Action<int> _onMessageReceived = count => { };

        public void AddOnMessageReceived(Action<int> onMessageReceived)
        {
            _onMessageReceived += onMessageReceived;
        }

        public void RemoveOnMessageReceived(Action<int> onMessageReceived)
        {
            _onMessageReceived -= onMessageReceived;
        }

        /// <summary>
        /// Called with the number of unread support messages.
        /// </summary>
        public void MessagesReceived(int count)
        {
            _onMessageReceived(count);
        }
    }
}
