/*
 * Starts repairing a broken building. The constructor accepts only buildings and records the id,
 * and Validate requires the type to allow breaking and the building to be broken. PreEdit predicts
 * the repair window from the server clock. Edit replaces that window with the times the server
 * returned and raises the construction-started event, and Undo clears the window and raises
 * construction-finished. Workers and buying state are updated after each change.
 */
using System;
using Assets.Core.Model.Common.Analytics;
using Assets.Core.Model.Common.Errors;
using Assets.Core.Model.Gameplay.Common.SceneObjects;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Network.GameServer;
using JsonProperty = Json.JsonAttribute;

namespace Assets.Core.Model.Gameplay.Shop.Commands
{
  public class RepairBuildingCmd : UserEditCmd<RepairBuildingCmd.Input, RepairBuildingCmd.Output>
  {
    private UserRef<SceneObject> _buildingRef;
    public RepairBuildingCmd(UserRef<SceneObject> buildingRef)
    {
      EventCategory = EventCategory.Buildings;

      _buildingRef = buildingRef;

      using (var user = AppModel.ReadUser())
      {
        var building = buildingRef.Get(user);

        // A non-building is rejected in the constructor with ArgumentException, before Input is
        // built, rather than as a client logic error.
        if (!building.IsBuilding)
          throw new ArgumentException("!IsBuilding");

        Init("RepairBuilding", new Input
        {
          BuildingId = building.Id
        });
      }
    }

    public class Input
    {
      [JsonProperty("i")]
      public long BuildingId;
    }

    public class Output
    {
      [JsonProperty("s")]
      public DateTime ConstructionStartTime;

      [JsonProperty("f")]
      public DateTime ConstructionFinishTime;
    }

    protected override void Validate(UserReadGuard user, Input input)
    {
      var building = _buildingRef.Get(user);

      if (null == building)
        throw new ClientLogicException(ErrorCode.Generic_ObjectNotFound, "Building not found");

      if (!building.Type.BuildingInfo.CanBeBroken || !building.BuildingInfo.Broken)
        throw new ClientLogicException(ErrorCode.Sector_BuildingIsNotBroken, "Building is not broken");
    }

    protected override void PreEdit(UserEditGuard user, Input input)
    {
      var building = _buildingRef.Get(user);
      // Repair length is the RepairSeconds of the building's current level: with 300 seconds, a
      // start at T gives a finish at T plus 5 minutes. The value must be present on that level
      // info, or Value throws.
      var startTime = AppModel.ServerTime.UtcNow;

      building.ConstructionInfo.ConstructionStartTime = startTime;
      building.ConstructionInfo.ConstructionFinishTime = startTime +
                                                         TimeSpan.FromSeconds(
                                                           building.Type.BuildingInfo
                                                             .GetLevelInfo(building.Level).RepairSeconds.Value);

      user.Workers.Update();
      user.Buying.Update(true, true);
    }

    protected override void Edit(UserEditGuard user, Input input, Output output)
    {
      var building = _buildingRef.Get(user);
      building.ConstructionInfo.ConstructionStartTime = output.ConstructionStartTime;
      building.ConstructionInfo.ConstructionFinishTime = output.ConstructionFinishTime;

      // The started event is raised only once the server's times are in place, not in PreEdit.
      building.ConstructionInfo.Constructable.OnConstructionStarted.Enqueue();

      user.Workers.Update();
      user.Buying.Update(true, true);
    }

    protected override bool Undo(UserEditGuard user, Input input)
    {
      var building = _buildingRef.Get(user);

      building.ConstructionInfo.ConstructionStartTime = null;
      building.ConstructionInfo.ConstructionFinishTime = null;

      building.ConstructionInfo.Constructable.OnConstructionFinished.Enqueue();

      user.Workers.Update();
      user.Buying.Update(true, true);

      return false;
    }
  }
}
