namespace Brivatec.Sdk
{
    /// <summary>
    /// Subscribes the player to their inbox, so that messages sent to them are delivered.
    /// </summary>
    public class SubscribeInboxCommand : ModelCommand
    {
        public override void Execute(ModelCommandContext context)
        {
            context.ModelService.SubscribeInbox();
        }
    }
}
