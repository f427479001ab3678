/*
 * Suspect outcomes numbered 0 to 5, with Retired as the default value.
 */
namespace Pegasus.Model
{
    public enum SuspectConclusion
    {
        Retired = 0,
        Dead = 1,
        Arrested = 2,
        Cleared = 3,
        Wanted = 4,
        Unknown = 5
    }
}
