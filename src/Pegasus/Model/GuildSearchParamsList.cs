/*
 * Stores one guild search parameter row and collects such rows in GuildSearchParamsList. All
 * fields are plain auto-properties: numeric ones are 0 and strings are null until they are set.
 */
using System;
using System.Collections.Generic;
using Brivatec.Sdk;

namespace Pegasus.Model
{    
    [Serializable]
    public class GuildSearchParams : IGedItem
    {
        public GuildSearchParams()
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
        /// DiscoveryType and JoinType are free strings, not enums, so any value in the data is
        /// accepted as it stands.
        /// </summary>
        public String DiscoveryType
        {
            get;
            set;
        }

        public Int32 ResultLimit
        {
            get;
            set;
        }

        /// <summary>
        /// MinMembers and MaxMembers are independent integers. No check here makes MinMembers at
        /// most MaxMembers, and ResultLimit has no range either.
        /// </summary>
        public Int32 MinMembers
        {
            get;
            set;
        }

        public Int32 MaxMembers
        {
            get;
            set;
        }

        public String JoinType
        {
            get;
            set;
        }

        public String Purpose
        {
            get;
            set;
        }
    }
	
    /// <summary>
    /// Concrete list type for guild search rows, so the table can be handed to Brivatec as an
    /// IBrivatecSerializable.
    /// </summary>
    [Serializable]
    public class GuildSearchParamsList : List<GuildSearchParams>, IBrivatecSerializable
    {
        public GuildSearchParamsList()
        {
		
        }
	
        public GuildSearchParamsList(List<GuildSearchParams> subject) : base(subject)
        {
		
        }
    }
}
