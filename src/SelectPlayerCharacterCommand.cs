/*
 * Sets the player's character id once; any later attempt throws and leaves the first choice in
 * place.
 */
using Brivatec.Sdk;
using Pegasus.Model;
using System;

public class SelectPlayerCharacterCommand : ModelCommand
{
    public ModelRef<PlayerModel> PlayerModel;
    public string CharacterId;

    public SelectPlayerCharacterCommand() { }

    public SelectPlayerCharacterCommand(PlayerModel playerModel, string characterId)
    {
        PlayerModel = new ModelRef<PlayerModel>(playerModel);
        CharacterId = characterId;
    }
    public override void Execute(ModelCommandContext context)
    {
        // A null or empty id counts as unset, so storing an empty CharacterId leaves the player
        // free to select again.
        if (String.IsNullOrEmpty(PlayerModel.Ref.PlayerCharacterId))
        {
            PlayerModel.Ref.PlayerCharacterId = CharacterId;
        }
        else
        {
            throw new Exception("Player character ID is already set");
        }
    }

    public override ModelRef[] GetModelRefs()
    {
        return new ModelRef[] { PlayerModel };
    }
}
