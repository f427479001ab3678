/*
 * Plain IDiscoverable record of a mission: ids, participant and watcher counts with their maxima,
 * timing, support flag and bucket id.
 */
using System;
using Brivatec.Sdk;

namespace Pegasus.Model.Discovery {
  public class UnderfireMissionDiscovery : IDiscoverable {
    public Guid ModelId;
    public Guid CreatorPlayerId;
    public int Participants;
    public int ParticipantsMax;
    public long StartTime;
    public long Duration;
    public int Watchers;
    public int WatchersMax;
    public bool SupportCalled;
    
    public string BucketId;
  }
}
