/*
 * Carries only an Active flag and an Id, with no other fields, and groups such rows in
 * NarrativeMomentsList for serialization. Each row is therefore identified by its Id alone.
 */
using System;
using System.Collections.Generic;
using Brivatec.Sdk;

namespace Pegasus.Model
{    
    [Serializable]
    public class NarrativeMoments : IGedItem
    {
        public NarrativeMoments()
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
    }
	
    /// <summary>
    /// Concrete list type for narrative moment rows, serialized through Brivatec.
    /// </summary>
    [Serializable]
    public class NarrativeMomentsList : List<NarrativeMoments>, IBrivatecSerializable
    {
        public NarrativeMomentsList()
        {
		
        }
	
        public NarrativeMomentsList(List<NarrativeMoments> subject) : base(subject)
        {
		
        }
    }
}
