using System;

namespace Pegasus.Utils
{
    /// <summary>
    /// A local notification: its text, an id that replaces an earlier one with the same id, and
    /// when it is due.
    /// </summary>
    public class NotificationMessage
    {
        public string NotificationId;
        public string Message;
        public DateTime Time;
    }
}
