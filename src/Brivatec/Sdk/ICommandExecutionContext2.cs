/*
 * Execution context extended with a read-only sequence number and time.
 */
namespace Brivatec.Sdk
{
    public interface ICommandExecutionContext2 : ICommandExecutionContext
    {
        long Sequence { get; }

        long Time { get; }
    }
}
