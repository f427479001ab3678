/*
 * Marks a shared underfire mission as successfully ended: it drops the mission's id from the
 * social missions' underfire set and releases every listed character from reservation so they can
 * be used again.
 */
using Brivatec.Sdk;
using System;
using System.Collections.Generic;

namespace Pegasus.Model.Missions
{
  public class CancelUnderfireMissionSuccessfulCommand : TrustedCommand
  {
    public List<long> PlayerCharacterRefIds;
    public ModelRef<Pegasus.Model.Character.CharacterInventoryModel> Inventory;
    public ModelRef<SocialMissionsModel> SocialMissions;
    public Guid ModelId;

    public CancelUnderfireMissionSuccessfulCommand() { }

    /// <summary>
    /// Removing the id happens before the character loop, and the Contains check makes a repeat run
    /// harmless for the set; the characters are unreserved whether or not the id was present.
    /// </summary>
    public override void Execute(ModelCommandContext context)
    {
      if(SocialMissions.Ref.UnderfireMissions.Contains(ModelId))
      {
        SocialMissions.Ref.UnderfireMissions.Remove(ModelId);
      }

      for(int i = 0; i < PlayerCharacterRefIds.Count; i++)
      {
        Pegasus.Model.Character.CharacterModel character = Inventory.Ref.GetItemByModelRef(PlayerCharacterRefIds[i]);
        character.IsReserved = false;
      }
    }

    public override ModelRef[] GetModelRefs()
    {
      // Declares the two models this command changes.
      return new ModelRef[] { SocialMissions, Inventory };
    }
  }
}
