/*
 * A model command that, when executed, writes a scene-character button field with the given
 * analytics id. It then writes each extra key/value pair. It refers to no models, so GetModelRefs
 * returns an empty array.
 */
using System.Collections.Generic;
using Brivatec.Sdk;

namespace Pegasus.Model.Analytics
{
    public class CharacterNodeAnalyticsCommand : ModelCommand
    {
        public string AnalyticsId;

        /// <summary>
        /// Starts as an empty dictionary, so Execute can enumerate it even when no extra fields
        /// were passed.
        /// </summary>
        public Dictionary<string, string> AdditionalFields = new Dictionary<string, string>();

        public CharacterNodeAnalyticsCommand()
        {
        }

        public CharacterNodeAnalyticsCommand(string analyticsId,
            Dictionary<string, string> additionalFields = null)
        {
            AnalyticsId = analyticsId;
            // A null argument keeps the empty default. A non-null dictionary is stored itself, not
            // copied, so later edits by the caller show up in Execute.
            if (additionalFields != null) AdditionalFields = additionalFields;
        }

        public override void Execute(ModelCommandContext context)
        {
            // The fixed key comes first, then the extra fields in the dictionary's enumeration
            // order.
            context.AnalyticsManager.Analytics.RecordField("button_scenecharacter", AnalyticsId);

            foreach (var tuple in AdditionalFields)
                context.AnalyticsManager.Analytics.RecordField(tuple.Key, tuple.Value);
        }

        public override ModelRef[] GetModelRefs()
        {
            return new ModelRef[] { };
        }
    }
}
