/*
 * Builds a GetModelData command that requests one model by id, writing the tag, sequence number,
 * time and ModelId in that order.
 */
using Brivatec.Sdk.Communication;
using static Brivatec.Sdk.Communication.BrivatecMessageBuilderExtensions; // Needed for the fluent write methods.

namespace Brivatec.Sdk {

  public sealed class ModelLoadBuilder : CommandPipelineBuilderBase {

    public string ModelId;

    public ModelLoadBuilder(long sequenceNumber, long time, string modelId) : base(sequenceNumber, time) {
      ModelId = modelId;
    }

    protected override void Build(CommandWrapper wrapper) {
      using (var messageBuilder = BrivatecMessageBuilder.Command()) {
        // The payload is copied out before the builder is disposed at the end of the using block.
        wrapper.Payload = messageBuilder
          .Write(PlatformCommand.GetModelData)
          .Write(SequenceNumber)
          .Write(Time)
          .Write(ModelId)
          .BuildCopy();
      }
    }
  }
}
