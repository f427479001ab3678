/*
 * Supplies an array of allowed string values and a default value.
 */
namespace Pegasus.Core
{
    public interface IEnumStringValues
    {
        string[] Values { get; }

        string DefaultValue { get; }
    }
}
