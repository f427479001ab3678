using System;
using System.Collections.Generic;
using Brivatec.Sdk;

namespace Pegasus.Model
{    
    /// <summary>
    /// Concrete list type for GachaBox rows, so the table can be handed to Brivatec as an
    /// IBrivatecSerializable.
    /// </summary>
    [Serializable]
    public class GachaBoxList : List<GachaBox>, IBrivatecSerializable
    {
        public GachaBoxList()
        {
		
        }
	
        /// <summary>
        /// Copies the rows of subject into a new list; later adds or removes on either list do not
        /// affect the other, and a null subject throws.
        /// </summary>
        public GachaBoxList(List<GachaBox> subject) : base(subject)
        {
		
        }
    }
}
