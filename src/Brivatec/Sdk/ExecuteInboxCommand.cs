namespace Brivatec.Sdk
{
    /// <summary>
    /// Sent when an inbox payload has been stored: it makes the model manager run that payload
    /// right after this command.
    /// </summary>
    public class ExecuteInboxCommand : ModelCommand
    {
        public override void Execute(ModelCommandContext context)
        {
            context.ModelService.ExecuteInboxCommand();
        }
    }
}
