// Stands in for the game's server: its copy of one shared model (a guild, an inbox, a leaderboard,
// an underfire mission), the sequence of the commands run on it, and the players that loaded it.
using System;
using System.Collections.Generic;
using Brivatec.Sdk;
using Brivatec.Sdk.Serializers;

namespace GameServer
{
  internal sealed class SharedModelHost
  {
    public SharedModelHost(Guid id, SharedModel model, Guid creatorId)
    {
      Id = id;
      Model = model;
      CreatorId = creatorId;
    }

    public Guid Id { get; private set; }

    public SharedModel Model { get; private set; }

    /// <summary>
    /// The server's copy runs commands as its creator sees them (the guild leader, the inbox
    /// owner, the mission owner), so checks on the executing player's membership hold.
    /// </summary>
    public Guid CreatorId { get; private set; }

    /// <summary>The sequence of the last command run on the model; 0 before any.</summary>
    public long Sequence { get; set; }

    public List<Player> Players { get; } = new List<Player>();

    /// <summary>
    /// A context whose guarded actions never run: the sender's own session performs them.
    /// </summary>
    public SharedCommandContext CreateContext(Guid senderId, ICommandExecutionContext2 context, ISerializer serializer)
    {
      return new SharedCommandContext(CreatorId, Id, Model, long.MaxValue, serializer)
      {
        BrivatecContext = context,
        SenderId = senderId,
      };
    }
  }
}
