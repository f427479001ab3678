/*
 * DeviceInfo carries device and connection details. DeviceInfoAnalyticsCommand writes every one of
 * its fields as an analytics field when executed. Each field is recorded under a key equal to the
 * field's own name, in the order set out in Execute. The parameterless constructor leaves Device
 * null, so Device must be assigned before Execute runs.
 */
using Brivatec.Sdk;

namespace Pegasus.Model.Analytics
{
    /// <summary>
    /// Plain data holder with no logic. Its string, int and bool fields are read one by one by
    /// DeviceInfoAnalyticsCommand.Execute.
    /// </summary>
    public class DeviceInfo
    {
        public string CountryCode;
        public string AdvertisingIdentifier;
        public string DeviceId;
        public string DeviceModelId;
        public string GraphicsDeviceName;
        public int SystemMemory;
        public int GraphicsMemory;
        public bool Wifi;
        public int BatteryLevel;
        public int ScreenWidth;
        public int ScreenHeight;
        
    }
    
    public class DeviceInfoAnalyticsCommand : ModelCommand
    {
        /// <summary>
        /// Must be non-null when Execute runs, because every field is read from it.
        /// </summary>
        public DeviceInfo Device;

        public DeviceInfoAnalyticsCommand()
        {
        }

        public DeviceInfoAnalyticsCommand(DeviceInfo device)
        {
            Device = device;
        }

        /// <summary>
        /// Writes all eleven DeviceInfo fields with one RecordField call each. Strings, ints and
        /// the bool are passed as their own types.
        /// </summary>
        public override void Execute(ModelCommandContext context)
        {
            context.AnalyticsManager.Analytics.RecordField("CountryCode", Device.CountryCode);
            context.AnalyticsManager.Analytics.RecordField("AdvertisingIdentifier", Device.AdvertisingIdentifier);
            context.AnalyticsManager.Analytics.RecordField("DeviceId", Device.DeviceId);
            context.AnalyticsManager.Analytics.RecordField("DeviceModelId", Device.DeviceModelId);
            context.AnalyticsManager.Analytics.RecordField("SystemMemory", Device.SystemMemory);
            context.AnalyticsManager.Analytics.RecordField("GraphicsMemory", Device.GraphicsMemory);
            context.AnalyticsManager.Analytics.RecordField("Wifi", Device.Wifi);
            context.AnalyticsManager.Analytics.RecordField("BatteryLevel", Device.BatteryLevel);
            // GraphicsDeviceName is recorded here after BatteryLevel, not in its declaration
            // order.
            context.AnalyticsManager.Analytics.RecordField("GraphicsDeviceName", Device.GraphicsDeviceName);
            context.AnalyticsManager.Analytics.RecordField("ScreenWidth", Device.ScreenWidth);
            context.AnalyticsManager.Analytics.RecordField("ScreenHeight", Device.ScreenHeight);
        }
    }
}
