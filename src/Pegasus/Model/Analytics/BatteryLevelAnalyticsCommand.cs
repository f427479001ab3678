/*
 * Model command that carries a battery level and records it as the BatteryLevel analytics field
 * when executed; the parameterless constructor leaves it at 0.
 */
using Brivatec.Sdk;

namespace Pegasus.Model.Analytics
{
    public class BatteryLevelAnalyticsCommand : ModelCommand
    {
        public int BatteryLevel;

        public BatteryLevelAnalyticsCommand() { }

        public BatteryLevelAnalyticsCommand(int batteryLevel)
        {
            BatteryLevel = batteryLevel;
        }

        public override void Execute(ModelCommandContext context)
        {
            context.AnalyticsManager.Analytics.RecordField("BatteryLevel", BatteryLevel);
        }
    }
}
