using System.Globalization;
using Pegasus.Model.Analytics;
using UnityEngine;

namespace Pegasus.Utils
{
    /// <summary>
    /// Collects the device details sent with the analytics at login and the battery level sent
    /// when combat starts and ends.
    /// </summary>
    public static class DeviceInfoHelper
    {
        public static DeviceInfo GetDeviceInfo()
        {
            return new DeviceInfo
            {
                CountryCode = RegionInfo.CurrentRegion.TwoLetterISORegionName,
                DeviceModelId = SystemInfo.deviceModel,
                Wifi = Application.internetReachability == NetworkReachability.ReachableViaLocalAreaNetwork,
                BatteryLevel = GetBatteryLevel(),
                ScreenWidth = Screen.width,
                ScreenHeight = Screen.height,
            };
        }

        /// <summary>
        /// The charge in percent, or -1 where the device does not report one (as here).
        /// </summary>
        public static int GetBatteryLevel()
        {
            return -1;
        }
    }
}
