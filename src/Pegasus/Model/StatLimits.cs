/*
 * Holds one stat's MinValue and MaxValue as Single values. No check keeps MinValue at or below
 * MaxValue.
 */
using System;
using Brivatec.Sdk;

namespace Pegasus.Model
{    
    [Serializable]
    public class StatLimits : IGedItem
    {
        public StatLimits()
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

        public Single MinValue
        {
            get;
            set;
        }

        public Single MaxValue
        {
            get;
            set;
        }
    }
}
