/*
 * Template for command builders: the public Build creates a wrapper holding sequence and time,
 * then the subclass override fills in its payload.
 */
namespace Brivatec.Sdk
{
  public abstract class CommandPipelineBuilderBase {

    public long SequenceNumber;
    public long Time;

    protected abstract void Build(CommandWrapper wrapper);

    public CommandPipelineBuilderBase(long sequenceNumber, long time) {
      SequenceNumber = sequenceNumber;
      Time = time;
    }

    public CommandWrapper Build() {
      var wrapper = new CommandWrapper {
        Sequence = SequenceNumber,
        Time = Time
      };

      Build(wrapper);

      return wrapper;
    }
  }
}
