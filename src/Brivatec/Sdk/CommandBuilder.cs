/*
 * Packs a model command into a command message made of a ModelCommand tag, the sequence number,
 * the time and the raw payload bytes, and marks the wrapper as a Command.
 */
using Brivatec.Sdk.Communication;
using static Brivatec.Sdk.Communication.BrivatecMessageBuilderExtensions; // Needed for the fluent write methods.

namespace Brivatec.Sdk {
  public sealed class CommandBuilder : CommandPipelineBuilderBase {

    public byte[] CommandPayload;

    public CommandBuilder(long sequenceNumber, long time, byte[] commandPayload) : base(sequenceNumber, time) {
      CommandPayload = commandPayload;
    }

    protected override void Build(CommandWrapper wrapper) {
      using (var messageBuilder = BrivatecMessageBuilder.Command()) {
        messageBuilder
          .Write(PlatformCommand.ModelCommand)
          .Write(SequenceNumber)
          .Write(Time)
          .Write(CommandPayload);

        // BuildCopy runs inside the using block, before the builder is disposed.
        wrapper.Payload = messageBuilder.BuildCopy();
      }

      wrapper.Type = BrivatecMessageType.Command;
    }
  }
}
