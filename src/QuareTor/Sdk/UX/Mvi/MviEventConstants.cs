/*
 * Holds the event name MviRepeater raises for each newly created item.
 */
namespace QuareTor.Sdk.UX.Mvi
{
    public class MviEventConstants 
    {
        public const string RepeaterItemCreated = "__repeaterItemCreated";
    }
}
