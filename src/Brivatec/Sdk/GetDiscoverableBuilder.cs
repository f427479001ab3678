/*
 * Builds a GetDiscoverableV2 command that asks for items by id, writing sequence, time,
 * transaction id, request type, the sink as one byte, then the id array.
 */
using System;
using Brivatec.Sdk.Communication;
using static Brivatec.Sdk.Communication.BrivatecMessageBuilderExtensions; // Needed for the fluent write methods.

namespace Brivatec.Sdk {
  public sealed class GetDiscoverableBuilder : CommandPipelineBuilderBase {
    public Guid TransactionId;
    public ContentRequest Request;
    public DiscoverySink Sink;
    public string[] Ids;

    public GetDiscoverableBuilder(
      long sequenceNumber,
      long time,
      DiscoverySink sink,
      string[] ids,
      Guid transactionId,
      ContentRequest request) : base(sequenceNumber, time) {
      TransactionId = transactionId;
      Request = request;
      Sink = sink;
      Ids = ids;
    }

    protected override void Build(CommandWrapper wrapper) {
      using (var messageBuilder = BrivatecMessageBuilder.Command()) {
        // Only Request.Type is written, so Request must be non-null; its path is not sent here,
        // unlike in the content-load command.
        wrapper.Payload = messageBuilder
          .Write(PlatformCommand.GetDiscoverableV2)
          .Write(SequenceNumber)
          .Write(Time)
          .Write(TransactionId)
          .Write(Request.Type)
          .Write((byte) Sink)
          .Write(Ids)
          .BuildCopy();
      }
    }
  }
}
