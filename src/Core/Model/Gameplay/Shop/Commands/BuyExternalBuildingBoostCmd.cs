/*
 * Speeds up the construction or repair of one external building, paid by regular resources, by
 * screws or by a black-market item. FillInput must run first: it caches the building that
 * Validate, PreEdit and Undo all read, and picks the boost type from the screws flag. PreEdit
 * saves the building's start time, finish time and instant flag. It then either shifts the
 * timeline earlier by the item's boost seconds or finishes the building at the current normalized
 * time. It also reschedules or cancels the building's local notification. Undo puts the saved
 * values back, refunds any screws taken and reschedules the notification at the old finish time.
 */
using System;
using Assets.Core.Model.Common.Errors;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.ExternalSlots.ExternalBuildings;


namespace Assets.Core.Model.Gameplay.Shop.Commands {
  public class BuyExternalBuildingBoostCmd : BuyBoostCmd {
    private readonly int _buildingId;
    private readonly bool _forScrews;
    private double _screwPrice;

    private bool _prevInstantFinish;
    private DateTime _prevFinishTime;
    private DateTime _prevStartTime;

    private ExternalBuilding _building;


    public BuyExternalBuildingBoostCmd(int buildingId, bool forScrews, int? itemId = null) : base(itemId) {
     _forScrews = forScrews;
      _buildingId = buildingId;
    }

    protected override void FillInput(UserReadGuard user, Input input) {
      _building = user.ExternalBuildings.GetBuildingById(_buildingId);
      input.ObjectId = _buildingId;
      input.TypeId = _forScrews ? BoostTypeId.InstantExternalBuildingForScrews : BoostTypeId.InstantExternalBuilding;
    }

    protected override void Validate(UserReadGuard user, Input input) {
      base.Validate(user, input);
      if (input.ObjectId == null) {
        throw new ClientLogicException(ErrorCode.Boost_ObjectNotFoundOrNotConstructing, "Object not found or not constructing");
      }

      if (_building.IsBroken && _building.TypeId.IsRobot()) {
        throw new ClientLogicException(ErrorCode.ExternalBuilding_BoostError, "Robots revive cant be boosted");
      }

      // The check that both construction times are set lets PreEdit read the times with .Value.
      var constructionInfo = _building.ConstructionInfo;
      if (!constructionInfo.ConstructionStartTime.HasValue || !constructionInfo.ConstructionFinishTime.HasValue) {
        throw new ClientLogicException(ErrorCode.ExternalBuilding_ConstructionNotInProgress, "ExternalBuilding is not in progress");
      }

      // Only a plain instant boost without a black-market item is checked against regular
      // resources here.
      if (input.BlackMarketItemId == null && input.TypeId == BoostTypeId.InstantExternalBuilding && !user.Resources.IsEnough(input.Price)) {
        throw new ClientLogicException(ErrorCode.Generic_NotEnoughResources, "Not enought resources");
      }

      if (input.TypeId == BoostTypeId.InstantExternalBuildingForScrews) {
        // A screw boost is paid in screws, so the regular price in the input is cleared.
        input.Price = null;

        if (!_building.IsBroken) {
          throw new ClientLogicException(ErrorCode.ExternalBuilding_BuildingIsNotBroken, "Boost for screws is only allowed for repairment");
        }

        // The screw price comes from the current construction finish time, which PreEdit reads
        // again when it charges.
        double screwsPrice = user.Shop.GetInstantExternalBuildingBoostScrewsPrice(_building.ConstructionInfo.ConstructionFinishTime.Value);
        if (!user.ExternalBuildings.CanSubstractScrews(screwsPrice)) {
          throw new ClientLogicException(ErrorCode.ExternalBuilding_NotEnoughResources, "Not enough screws to boost ExternalBuilding");
        }
      }
    }

    protected override void PreEdit(UserEditGuard user, Input input) {
      _prevInstantFinish = _building.ConstructionInfo.InstantFinish;
      _prevFinishTime = _building.ConstructionInfo.ConstructionFinishTime.Value;
      _prevStartTime = _building.ConstructionInfo.ConstructionStartTime.Value;

      if (Item != null) {
        // Example: finish at 12:00 and a 3600-second boost give 11:00. If the current time is
        // 11:30, that is not later than now, so the else branch finishes the building instantly.
        var finishTime = _prevFinishTime.AddSeconds(-Item.BoostData.TimeSeconds);
        if (finishTime > user.Normalization.Time) {
          _building.ConstructionInfo.ConstructionFinishTime = finishTime;
          // The start time moves back by the same amount, so the construction length stays the
          // same.
          _building.ConstructionInfo.ConstructionStartTime = _prevStartTime.AddSeconds(-Item.BoostData.TimeSeconds);
          AppModel.LocalNotifications.ScheduleExternalBuilding(_building.Id, finishTime);
        } else {
          _building.ConstructionInfo.ConstructionFinishTime = user.Normalization.Time;
          _building.ConstructionInfo.InstantFinish = true;
          AppModel.LocalNotifications.CancelExternalBuilding(_building.Id);
        }
      } else if (input.TypeId == BoostTypeId.InstantExternalBuilding) {
        _building.ConstructionInfo.ConstructionFinishTime = user.Normalization.Time;
        _building.ConstructionInfo.InstantFinish = true;
        AppModel.LocalNotifications.CancelExternalBuilding(_building.Id);
      } else if (input.TypeId == BoostTypeId.InstantExternalBuildingForScrews) {
        // The price is stored so that Undo can refund exactly what was charged.
        _screwPrice = user.Shop.GetInstantExternalBuildingBoostScrewsPrice(_prevFinishTime);
        user.ExternalBuildings.SubstractScrews(_screwPrice);

        _building.ConstructionInfo.ConstructionFinishTime = user.Normalization.Time;
        _building.ConstructionInfo.InstantFinish = true;
        AppModel.LocalNotifications.CancelExternalBuilding(_building.Id);
      }


      base.PreEdit(user, input);
    }

    protected override bool Undo(UserEditGuard user, Input input)
    {
      _building.ConstructionInfo.ConstructionFinishTime = _prevFinishTime;
      _building.ConstructionInfo.ConstructionStartTime = _prevStartTime;
      _building.ConstructionInfo.InstantFinish = _prevInstantFinish;

      // When an item or regular resources paid for the boost, _screwPrice keeps its default of 0,
      // so no screws are added back.
      if (_forScrews) {
        user.ExternalBuildings.AddScrews(_screwPrice);
      }

      // The notification is cancelled and then scheduled again, so it fires at the restored finish
      // time.
      AppModel.LocalNotifications.CancelExternalBuilding(_building.Id);
      AppModel.LocalNotifications.ScheduleExternalBuilding(_building.Id, _prevFinishTime);
      return base.Undo(user, input);
    }
  }
}
