/*
 * Builds a content-load command whose tag comes from LoadType. The tag is followed by sequence,
 * time, transaction id, the request's type and path, then a checksum count and each checksum in
 * list order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brivatec.Sdk.Communication;
using static Brivatec.Sdk.Communication.BrivatecMessageBuilderExtensions; // Needed for the fluent write methods.

namespace Brivatec.Sdk {

  public sealed class ContentLoadBuilder : CommandPipelineBuilderBase {

    public PlatformCommand LoadType;
    public Guid TransactionId;
    public ContentRequest Request;
    public List<byte[]> Checksums;

    public ContentLoadBuilder(
      long sequenceNumber, 
      long time, 
      PlatformCommand loadType, 
      Guid transactionId, 
      ContentRequest request, 
      List<byte[]> checksums) : base(sequenceNumber, time) {
      
      LoadType = loadType;
      TransactionId = transactionId;
      Request = request;
      Checksums = checksums;
    }

    protected override void Build(CommandWrapper wrapper) {
      using (var messageBuilder = BrivatecMessageBuilder.Command()) {
        messageBuilder
          .Write(LoadType)
          .Write(SequenceNumber)
          .Write(Time)
          .Write(TransactionId)
          .Write(Request.Type)
          .Write(Request.Path)
          .Write(Checksums.Count());

        // The count written just before tells the reader how many checksum entries follow; for
        // example, two checksums write 2 and then both arrays. Checksums must not be null.
        Checksums.ForEach(checksum => {
          messageBuilder.Write(checksum);
        });

        wrapper.Payload = messageBuilder.BuildCopy();
      }
    }
  }
}
