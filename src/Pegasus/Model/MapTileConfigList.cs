/*
 * Holds one map tile row with integer grid coordinates and an Available value, and groups such
 * rows into MapTileConfigList.
 */
using System;
using System.Collections.Generic;
using Brivatec.Sdk;

namespace Pegasus.Model
{    
    [Serializable]
    public class MapTileConfig : IGedItem
    {
        public MapTileConfig()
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

        public Int32 CoordinateX
        {
            get;
            set;
        }

        public Int32 CoordinateY
        {
            get;
            set;
        }

        /// <summary>
        /// Available is an Int32, not a Boolean, so it can carry any integer; nothing here limits
        /// it to 0 or 1. CoordinateX and CoordinateY have no bounds either.
        /// </summary>
        public Int32 Available
        {
            get;
            set;
        }
    }
	
    /// <summary>
    /// Concrete list type for map tile rows, serialized through Brivatec.
    /// </summary>
    [Serializable]
    public class MapTileConfigList : List<MapTileConfig>, IBrivatecSerializable
    {
        public MapTileConfigList()
        {
		
        }
	
        public MapTileConfigList(List<MapTileConfig> subject) : base(subject)
        {
		
        }
    }
}
