/*
 * Holds one Helpshift configuration row, pairing a FAQ id and a tag as plain strings, and groups
 * such rows in HelpshiftConfigList for serialization.
 */
using System;
using System.Collections.Generic;
using Brivatec.Sdk;

namespace Pegasus.Model
{    
    [Serializable]
    public class HelpshiftConfig : IGedItem
    {
        public HelpshiftConfig()
        {
		
        }

        public Boolean Active
        {
            get;
            set;
        }

        public String Id
        {
            get;
            set;
        }

        /// <summary>
        /// Both values are strings with no format check, and either one stays null if it is never
        /// assigned.
        /// </summary>
        public String HelpshiftFaqId
        {
            get;
            set;
        }

        public String HelpshiftTag
        {
            get;
            set;
        }
    }
	
    /// <summary>
    /// Concrete list type for Helpshift config rows, serialized through Brivatec.
    /// </summary>
    [Serializable]
    public class HelpshiftConfigList : List<HelpshiftConfig>, IBrivatecSerializable
    {
        public HelpshiftConfigList()
        {
		
        }
	
        public HelpshiftConfigList(List<HelpshiftConfig> subject) : base(subject)
        {
		
        }
    }
}
