/*
 * Client execution context whose Time and Sequence, read-only in ICommandExecutionContext2, can
 * also be set here.
 */
namespace Brivatec.Sdk
{
    public interface IClientCommandExecutionContext : ICommandExecutionContext2, ICommandExecutionContext
    {
        long Time { get; set; }

        long Sequence { get; set; }
    }
}
