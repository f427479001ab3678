/*
 * Stores a chat message timestamp on the referenced player. The only constructor leaves both
 * fields at their defaults, so the caller must set them.
 */
using Brivatec.Sdk;

namespace Pegasus.Model.Guilds
{
	public class SetLastMessageTimeCommand : ModelCommand
	{
		public ModelRef<PlayerModel> Player;
		public long Timestamp;

		public SetLastMessageTimeCommand()
		{
		}

		public override void Execute(ModelCommandContext context)
		{
			Player.Ref.LastChatMessageTimestamp = Timestamp;
		}

		public override ModelRef[] GetModelRefs()
		{
			return new ModelRef[1] { Player };
		}
	}
}
