using System;
using System.Collections.Generic;
using Brivatec.Sdk;

namespace Pegasus.Model
{
  /// <summary>
  /// Moves the player to a map location and stores the characters standing there, keyed by node
  /// index; travelling passes an empty set so the new location is populated afresh.
  /// </summary>
  public class SetLocationCommand : ModelCommand
  {
    public ModelRef<LocationModel> Location;
    public string LocationId;
    public Dictionary<int, LocationModel.PlayerInfo> Characters;

    public SetLocationCommand() { }

    public SetLocationCommand(LocationModel locationModel, string locationId, Dictionary<int, LocationModel.PlayerInfo> characters)
    {
      Location = new ModelRef<LocationModel>(locationModel);
      LocationId = locationId;
      Characters = characters;
    }

    public override void Execute(ModelCommandContext context)
    {
      MapLocations mapLocation = context.ContentManager.GetContent<MapLocationsList>("BinaryGed/MapLocationsList").Find(location => location.Id == LocationId);
      if(mapLocation == null)
        throw new Exception("No map location with id " + LocationId);

      Location.Ref.CurrentLocationId = LocationId;
      Location.Ref.Characters = Characters;
    }

    public override ModelRef[] GetModelRefs()
    {
      return new ModelRef[] { Location };
    }
  }
}
