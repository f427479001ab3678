/*
 * Model command that records a button press under button_pressed, then records each extra
 * key-value pair as its own field.
 */
using Brivatec.Sdk;

using System.Collections.Generic;

namespace Pegasus.Model.Analytics
{
    public class ButtonAnalyticsCommand : ModelCommand
    {
        public string AnalyticsId;
        public Dictionary<string, string> AdditionalFields = new Dictionary<string, string>();

        public ButtonAnalyticsCommand() { }

        public ButtonAnalyticsCommand(string analyticsId, Dictionary<string, string> additionalFields = null)
        {
            AnalyticsId = analyticsId;

            // A null argument keeps the default empty dictionary. A given dictionary is stored by
            // reference, so later edits by the caller show up in Execute.
            if (additionalFields != null)
            {
                AdditionalFields = additionalFields;
            }
        }

        public override void Execute(ModelCommandContext context)
        {
            context.AnalyticsManager.Analytics.RecordField("button_pressed", AnalyticsId);

            foreach (var value in AdditionalFields)
            {
                context.AnalyticsManager.Analytics.RecordField(value.Key, value.Value);
            }
        }

        /// <summary>
        /// The command refers to no models, so an empty array is returned.
        /// </summary>
        public override ModelRef[] GetModelRefs()
        {
            return new ModelRef[0];
        }
    }
}
