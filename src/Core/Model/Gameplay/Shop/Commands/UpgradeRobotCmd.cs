/*
 * Replaces a max-level robot with a later robot type from the static upgrade list and charges the
 * price difference. Validate does the lookups and stores the robot, both types and the price in
 * fields, so PreEdit, Edit and Undo depend on it having run first on the same instance. PreEdit
 * switches the type, drops the level to 0, sets a construction period and takes the price. Edit
 * syncs the robot with the server and refunds any price gap; Undo restores the type and level and
 * returns the price.
 */
using System;
using System.Linq;
using Assets.Core.Model.Common.Analytics;
using Assets.Core.Model.Common.Errors;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Common.SceneObjects;
using Assets.Core.Model.Gameplay.Common.SceneObjects.Info;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Network.GameServer;
using JsonProperty = Json.JsonAttribute;

namespace Assets.Core.Model.Gameplay.Shop.Commands
{
  public class UpgradeRobotCmd : UserEditCmd<UpgradeRobotCmd.Input, UpgradeRobotCmd.Otuput>
  {
    private SceneObject _robot;
    private SceneObjectType _existingSot;
    private SceneObjectType _newSot;
    private Resources _price;

    private int _prevLevel;

    public UpgradeRobotCmd(UserRef<SceneObject> robot, int newRobotType)
    {
      EventCategory = EventCategory.Buildings;

      using (var user = AppModel.ReadUserOrUseCurrent())
      {
        Init("UpgradeRobot", new Input
        {
          UpgradingRobotId = robot.Get(user).Id,
          NewRobotTypeId = newRobotType
        });
      }
    }

    public class Input
    {
      [JsonProperty("o")]
      public long UpgradingRobotId;

      [JsonProperty("l")]
      public int NewRobotTypeId;
    }

    public class Otuput
    {
      [JsonProperty("o")]
      public SceneObject UpgradedRobot;

      [JsonProperty("p")]
      public Resources Price;
    }

    protected override void Validate(UserReadGuard user, Input input)
    {
      _robot = user.Sector.GetBuilding(input.UpgradingRobotId);
      if(null != _robot.GraphicsInfo && _robot.GraphicsInfo.IsHidden)
        throw new ClientLogicException(ErrorCode.Generic_ObjectsDataMismatch, "Invalid object data");

      _existingSot = _robot.Type;
      _newSot = StaticData.GetObjectType(input.NewRobotTypeId);

      if(null == _existingSot.SaleableInfo)
        throw new ClientLogicException(ErrorCode.Shop_ObjectCannotBeBought, "Object cannot be bought");

      // The robot must be at the last level of its current type: with 5 level infos, only level 5
      // passes.
      if(_robot.Id < 0 || _robot.Level != _existingSot.SaleableInfo.LevelInfos.Length)
        throw new ClientLogicException(ErrorCode.Generic_ObjectsDataMismatch, "Invalid object data");

      if(null != _existingSot.BuildingInfo && _existingSot.BuildingInfo.CanBeBroken && _robot.BuildingInfo.Broken)
        throw new ClientLogicException(ErrorCode.Generic_ObjectsDataMismatch, "Invalid object data");

      var upgradeableRobots = StaticData.Current.RobotUpgradeList;

      if(null == upgradeableRobots)
        throw new ClientLogicException(ErrorCode.Generic_FunctionalityIsDisabled, "Functionality Is Disabled");

      if(!upgradeableRobots.Contains(_existingSot.Id) || !upgradeableRobots.Contains(_newSot.Id))
        throw new ClientLogicException(ErrorCode.Generic_ObjectsDataMismatch, "Invalid object data");

      // Position in the upgrade list sets the order, and the new type must come strictly after the
      // current one. With the list [A, B, C], A can become B or C, but C cannot become A and A
      // cannot become A.
      var i1 = Array.IndexOf((int[])upgradeableRobots, _existingSot.Id);
      var i2 = Array.IndexOf((int[])upgradeableRobots, _newSot.Id);

      if (i1 >= i2)
        throw new ClientLogicException(ErrorCode.Generic_ObjectsDataMismatch, "Invalid object data");

      // The charge is the new type's level-1 price minus the current type's price at the robot's
      // level; 1200 against 500 costs 700.
      var pE = user.Shop.GetPrice(_existingSot, _robot.Level, true);
      var pN = user.Shop.GetPrice(_newSot, 1, true);
      _price = pN.Substract(pE);

      if (!user.Resources.IsEnough(_price))
        throw new ClientLogicException(ErrorCode.Generic_NotEnoughResources, "Not enought resources");
      
      var robot = user.Sector.GetBuilding(_robot.Id);
      if (robot == null)
        throw new ClientLogicException(ErrorCode.Generic_ObjectNotFound, "Object is not found");
    }

    protected override void PreEdit(UserEditGuard user, Input input)
    {
      _prevLevel = _robot.Level;
      _robot.Type = _newSot;
      _robot.ConstructionInfo.Level = 0;

      // The construction period is given the count GetBuildings returns for the new type id with
      // argument 0.
      var robotCount = user.Sector.GetBuildings(_robot.Type.Id, 0).Count();
      user.ConstructionData.SetConstructionPeriod(_robot, user.Normalization.Time, false, robotCount);
      
      user.Resources.Substract(_price);
    }

    protected override void Edit(UserEditGuard user, Input input, Otuput output)
    {
      _robot.Update(user, output.UpgradedRobot);
      // If the server's price differs, local minus server is added back: 700 charged locally
      // against 650 from the server refunds 50.
      if (_price.NotEquals(output.Price))
      {
        user.Resources.Add(_price.Substract(output.Price));
      }
    }

    protected override bool Undo(UserEditGuard user, Input input)
    {
      // The level comes back from the value saved in PreEdit and the construction times are
      // cleared; the refund uses the locally charged price.
      _robot.Type = _existingSot;
      _robot.ConstructionInfo.Level = _prevLevel;
      _robot.ConstructionInfo.ConstructionStartTime = null;
      _robot.ConstructionInfo.ConstructionFinishTime = null;

      user.Resources.Add(_price);

      return false;
    }
  }
}
