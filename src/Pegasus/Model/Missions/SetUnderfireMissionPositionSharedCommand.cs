using Brivatec.Sdk;

namespace Pegasus.Model.Missions
{
	/// <summary>
	/// Runs on the shared mission and sets the sender's own map position in its watcher entry; a
	/// sender who is not watching changes nothing.
	/// </summary>
	public class SetUnderfireMissionPositionSharedCommand : ISharedCommand
	{
		public int PositionX;
		public int PositionY;

		public SetUnderfireMissionPositionSharedCommand()
		{
		}

		public void Execute(SharedCommandContext context)
		{
			var shared = (UnderfireMissionSharedModel)context.SharedModel;
			var watcher = shared.Watchers.Find(item => item.PlayerId == context.SenderId);
			if (watcher == null)
			{
				return;
			}

			watcher.PositionX = PositionX;
			watcher.PositionY = PositionY;
			watcher.PositionSetted = true;
		}
	}
}
