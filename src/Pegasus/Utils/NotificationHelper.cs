namespace Pegasus.Utils
{
    /// <summary>
    /// Sets up the device's local notifications before the game schedules any.
    /// </summary>
    public static class NotificationHelper
    {
        public static bool Initialized { get; private set; }

        /// <summary>
        /// True when the player is also to receive remote (push) notifications.
        /// </summary>
        public static bool RemoteNotifications { get; private set; }

        public static void Init(bool remoteNotifications)
        {
            RemoteNotifications = remoteNotifications;
            Initialized = true;
        }
    }
}
