/*
 * Posts a player's chat text to the given broker id as a non-system message, records the send time
 * on the player model, and logs the player's guild id and the message text to analytics.
 */
using System;
using Brivatec.Sdk;

namespace Pegasus.Model
{
	public class SendChatMessageCommand : ModelCommand
	{
		public ModelRef<PlayerModel> Player;
		public Guid Guid;
		public string Message;

		public SendChatMessageCommand()
		{
		}

		public override void Execute(ModelCommandContext context)
		{
			// SenderId and TargetId are not set on this message, so they keep their default
			// values.
			context.PublishMessage(Guid, new ChatSharedMessage { Message = Message, Time = context.Time, IsSystemMessage = false});
			Player.Ref.LastChatMessageTimestamp = context.Time;
			context.AnalyticsManager.Analytics.RecordField("chat_message_guild", Player.Ref.GuildId);
			context.AnalyticsManager.Analytics.RecordField("chat_message", Message);
		}

		public override ModelRef[] GetModelRefs()
		{
			return new []{ Player };
		}
	}
}
