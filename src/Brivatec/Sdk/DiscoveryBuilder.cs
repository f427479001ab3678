/*
 * Builds a DiscoverV2 command carrying sequence, time, transaction id, type name, the sink as a
 * single byte, the query name and its parameter strings.
 */
using System;
using Brivatec.Sdk.Communication;
using static Brivatec.Sdk.Communication.BrivatecMessageBuilderExtensions; // Needed for the fluent write methods.

namespace Brivatec.Sdk {
  public sealed class DiscoveryBuilder : CommandPipelineBuilderBase {
    public Guid TransactionId;
    public string TypeName;
    public DiscoverySink Sink;
    public string QueryName;
    public string[] Parameters;
    public ContentRequest Request;

    /// <summary>
    /// Constructor parameters come in a different order from the written fields; only Build fixes
    /// the payload order.
    /// </summary>
    public DiscoveryBuilder(
      long sequenceNumber,
      long time,
      DiscoverySink sink,
      string queryName,
      string[] parameters,
      Guid transactionId,
      string typeName, 
      ContentRequest request) : base(sequenceNumber, time) {

      TransactionId = transactionId;
      TypeName = typeName;
      Sink = sink;
      QueryName = queryName;
      Parameters = parameters;
      Request = request;
    }

    protected override void Build(CommandWrapper wrapper) {
      using (var messageBuilder = BrivatecMessageBuilder.Command()) {
        // The order of these writes is the message layout, so reordering them changes what the
        // receiver reads; the sink is cast to byte so it takes one byte.
        wrapper.Payload = messageBuilder
          .Write(PlatformCommand.DiscoverV2)
          .Write(SequenceNumber)
          .Write(Time)
          .Write(TransactionId)
          .Write(TypeName)
          .Write((byte) Sink)
          .Write(QueryName)
          .Write(Parameters)
          .BuildCopy();
      }
    }
  }
}
