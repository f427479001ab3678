/*
 * Maps one row to an integer AlignmentId and a MapLocationID string, and groups such rows in
 * LocationUnlockList for serialization.
 */
using System;
using System.Collections.Generic;
using Brivatec.Sdk;

namespace Pegasus.Model
{    
    [Serializable]
    public class LocationUnlock : IGedItem
    {
        public LocationUnlock()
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
        /// No lookup or validation happens here, so AlignmentId and MapLocationID are stored as
        /// given even if they do not match any alignment or location.
        /// </summary>
        public Int32 AlignmentId
        {
            get;
            set;
        }

        public String MapLocationID
        {
            get;
            set;
        }
    }
	
    /// <summary>
    /// Concrete list type for location unlock rows, serialized through Brivatec.
    /// </summary>
    [Serializable]
    public class LocationUnlockList : List<LocationUnlock>, IBrivatecSerializable
    {
        public LocationUnlockList()
        {
		
        }
	
        public LocationUnlockList(List<LocationUnlock> subject) : base(subject)
        {
		
        }
    }
}
