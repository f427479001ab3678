/*
 * Appends one guild join response to an inbox shared model's GuildResponses list. A shared model
 * of any other type is logged as an error and left unchanged.
 */
namespace Pegasus.Model.Guilds
{
  using System;
  using Brivatec.Sdk;
  
  public class AddGuildResponseSharedCommand : Brivatec.Sdk.ISharedCommand
  {
    public InboxModel.GuildResponse Response;
    
    public AddGuildResponseSharedCommand()
    {
    }
    
    /// <summary>
    /// Builds the same GuildResponse that the success and failure commands set through an object
    /// initializer.
    /// </summary>
    public AddGuildResponseSharedCommand(System.Guid guildId, bool accepted, long time, PendingGuildJoinRequest request)
    {
      this.Response = new InboxModel.GuildResponse
      {
          GuildId = guildId, 
          Accepted = accepted, 
          Time = time, 
          Request = request
      };
    }

    public void Execute(Brivatec.Sdk.SharedCommandContext context)
    {
      if (!(context.SharedModel is InboxModel))
      {
        context.BrivatecContext.LoggingService.Error(delegate {
                return string.Format("AddGuildResponseSharedCommand: Public id: {0} Shared model id: {1} Sender id:{2} Shared model is wrong type ", context.PublicId, context.SharedModelId, context.SenderId);
            });
        return;
      }
      
      InboxModel model = ((InboxModel)(context.SharedModel));
      // No duplicate check is made, so each execution adds one entry.
      model.GuildResponses.Add(this.Response);
    }
  }
}
