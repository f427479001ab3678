/*
 * Describes one guild rank row as a set of independent Boolean flags plus Active and Id, and wraps
 * such rows in GuildRanksList for serialization. Every flag is false after the parameterless
 * constructor runs, so a row that is never filled in grants none of them. No property checks or
 * refers to another, and the list adds only constructors over List<GuildRanks>.
 */
using System;
using System.Collections.Generic;
using Brivatec.Sdk;

namespace Pegasus.Model
{    
    [Serializable]
    public class GuildRanks : IGedItem
    {
        public GuildRanks()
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

        public Boolean Promote
        {
            get;
            set;
        }

        public Boolean Demote
        {
            get;
            set;
        }

        public Boolean Kick
        {
            get;
            set;
        }

        public Boolean Ban
        {
            get;
            set;
        }

        public Boolean EditGuild
        {
            get;
            set;
        }

        public Boolean ToggleOpen
        {
            get;
            set;
        }

        public Boolean Accept
        {
            get;
            set;
        }

        /// <summary>
        /// SendInvitationClosed and SendInvitationOpen are two separate flags rather than one value
        /// keyed on open state. Each one is set independently of ToggleOpen.
        /// </summary>
        public Boolean SendInvitationClosed
        {
            get;
            set;
        }

        public Boolean SendInvitationOpen
        {
            get;
            set;
        }
    }
	
    /// <summary>
    /// Concrete list type for guild rank rows, serialized through Brivatec.
    /// </summary>
    [Serializable]
    public class GuildRanksList : List<GuildRanks>, IBrivatecSerializable
    {
        public GuildRanksList()
        {
		
        }
	
        public GuildRanksList(List<GuildRanks> subject) : base(subject)
        {
		
        }
    }
}
