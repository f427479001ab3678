/*
 * PropertyAttribute that ties a serialized field to a list of allowed strings supplied by the
 * given type. Names and DefaultValue read that type's static Instance property by reflection on
 * every access and cast the result to IEnumStringValues. EnforceValidValue is fixed in the
 * constructor and defaults to true.
 */
using UnityEngine;
using System;

namespace Pegasus.Core
{
    public class EnumStringAttribute : PropertyAttribute
    {
        private Type _type;
        
        public EnumStringAttribute(Type type, bool enforceValidValue = true)
        {
            _type = type;
            EnforceValidValue = enforceValidValue;
        }

        public string[] Names
        {
            get
            {
                // Throws if the type has no public static Instance property, or if its value does
                // not implement IEnumStringValues.
                IEnumStringValues instance = (IEnumStringValues) _type.GetProperty("Instance").GetValue(null);
                return instance.Values;
            }
        }
        
        public bool EnforceValidValue { get; private set; }

        public string DefaultValue
        {
            get
            {
                IEnumStringValues instance = (IEnumStringValues) _type.GetProperty("Instance").GetValue(null);
                return instance.DefaultValue;
            }
        }
    }
}
