// Stands in for the game's server: one message broker (a guild's chat), its subscribers and the
// messages published on it, kept for the run so that subscribers can sync what they missed.
using System;
using System.Collections.Generic;

namespace GameServer
{
  internal sealed class Broker
  {
    public Broker(Guid id)
    {
      Id = id;
    }

    public Guid Id { get; private set; }

    /// <summary>The sequence of the last message; messages are numbered from 1.</summary>
    public long Sequence { get; private set; }

    public List<Player> Subscribers { get; } = new List<Player>();

    public List<Message> Messages { get; } = new List<Message>();

    public Message Add(Guid senderId, byte[] payload, long time)
    {
      var message = new Message
      {
        Sequence = ++Sequence,
        Time = time,
        SenderId = senderId,
        Payload = payload,
      };
      Messages.Add(message);
      return message;
    }

    public sealed class Message
    {
      public long Sequence;
      public long Time;
      public Guid SenderId;
      public byte[] Payload;
    }
  }
}
