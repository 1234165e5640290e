/*
 * Contributes resources to a fortification of a tower held by the user's alliance, or pays gold to
 * finish its upgrade at once. Validate checks the feature flag, the fortification type and the
 * resource mix, and for non-gold contributions it also checks the alliance's daily tower update
 * limit. PreEdit increments the update counter and Undo decrements it. Edit deducts the resources
 * returned by the server and applies them through UpdateLocation, while a full user refresh only
 * reapplies the location change and deducts nothing. UpdateLocation either finishes the upgrade
 * for gold or stores the resources and can start the upgrade, and then it records a history entry
 * for the resources used.
 */
using Assets.Core.Model.Common.Collections;
using Assets.Core.Model.Common.Errors;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Network.GameServer;
using Json;
using System;
using System.Linq;

namespace Assets.Core.Model.Gameplay.Locations.Towers.Commands {
  public class ContributeFortificationResourcesCmd : UserEditCmd<ContributeFortificationResourcesCmd.Input, Resources> {

    public class Input {
      [JsonAttribute("t")]
      public long TowerId;
      [JsonAttribute("r")]
      public Resources Resources;
      [JsonAttribute("f")]
      public TowerFortificationTypeId FortificationTypeId;
      [JsonAttribute("s")]
      public bool StartUpgrade;
    }

    public ContributeFortificationResourcesCmd(long towerId, Resources resources, TowerFortificationTypeId fortificationTypeId, bool startUpgrade) {
      Init("ContributeFortificationResources",
        new Input {
          TowerId = towerId,
          Resources = resources,
          FortificationTypeId = fortificationTypeId,
          StartUpgrade = startUpgrade,
        });
    }

    protected override void Validate(UserReadGuard user, Input input) {
      if (!AppModel.Settings.Features.Towers.FortificationEnabled) {
        throw new ClientLogicException("Fortification is diesabled");
      }
      if (!Enum.IsDefined(typeof(TowerFortificationTypeId), input.FortificationTypeId)) {
        throw new ClientLogicException("Invalid TowerFortificationTypeId");
      }
      var resources = input.Resources;
      // The mix must have no negatives and no biochips or black crystals. Uranium, titanite and
      // money must be equal, and any gold must equal the whole capacity. Because && binds tighter
      // than ||, the gold clause is evaluated as one term. Example: 50/50/50 of uranium, titanite
      // and money passes, while 50/40/50 fails.
      if (resources.IsNegative() || resources.GoldMoney < 0 || resources.Biochips > 0 || resources.BlackCrystals > 0 || resources.GoldMoney > 0 && resources.Capacity() != resources.GoldMoney
          || resources.Uranium != resources.Titanite || resources.Uranium != resources.Money) {
        throw new ClientLogicException(ErrorCode.Generic_WrongResources, "Wrong resources");
      }
      if (!user.Alliance.UserInAlliance) {
        throw new ClientLogicException(ErrorCode.Location_UserIsNotInAlliance, "User is not in alliance");
      }
      bool isGolden = input.Resources.GoldMoney > 0;
      // Contributions that include gold skip the daily limit check.
      if (!isGolden && user.Alliance.TowerUpdatesToday >= user.Alliance.GetTowerUpdateLimit()) {
        throw new ClientLogicException(ErrorCode.Location_ExceedDailyLimitForTowerUpdates, "Tower upgrade limit exceeded");
      }
    }

    protected override void PreEdit(UserEditGuard user, Input input) {
      // The counter is incremented for every contribution, gold or not, and Undo decrements it in
      // the same unconditional way.
      user.Alliance.TowerUpdatesToday++;
    }

    protected override void Edit(UserEditGuard user, Input input, Resources resources) {
      // Deducts the amount the server reported, not the amount requested.
      user.Resources.Substract(resources);
      UpdateLocation(user, input, resources);
      user.Locations.LocationsChanged.Enqueue();
    }

    protected override void EditOnFullUserRefresh(UserEditGuard user, Input input, Resources resources) {
      UpdateLocation(user, input, resources);
      user.Locations.LocationsChanged.Enqueue();
    }

    protected override bool Undo(UserEditGuard user, Input input) {
      user.Alliance.TowerUpdatesToday--;
      return false;
    }

    private void UpdateLocation(UserEditGuard user, Input input, Resources resources) {
      var location = user.Locations[input.TowerId];
      if (location == null) {
        return;
      }
      var occupant = location.GameData.OccupantAllianceId;
      // Leaves the tower unchanged if the user's alliance no longer occupies it.
      if (occupant != user.Alliance.UserAllianceId) {
        return;
      }
      if (location.GameData.TowerData == null) {
        return;
      }
      var now = user.Normalization.Time;
      var isGolden = resources.GoldMoney > 0;
      var fortification = user.Locations.GetOrAddTowerFortification(location, input.FortificationTypeId);
      if (fortification.IsMaxLevel()) {
        return;
      }
      if (!user.Locations.IsImplementedRequiredConditions(location, input.FortificationTypeId)) {
        return;
      }

      Resources toConvert;
      if (isGolden) {
        var price = user.Shop.GetTowerFortificationBoostPrice(fortification);
        // Gold below the boost price leaves the fortification unchanged. Otherwise the history
        // records the price, not the gold that was sent.
        if (price.GoldMoney > resources.GoldMoney) {
          return;
        }
        toConvert = price;
        fortification.FinishUpgrade();
      } else {
        var fortifications = location.GameData.TowerData.FortificationData.Fortifications;
        // Refuses the contribution while the tower itself or any of its fortifications has an
        // upgrade running.
        if (location.GameData.TowerData.UpgradeFinishTime != null
            || !fortifications.IsNullOrEmpty() && fortifications.Any(f => f.FinishUpgradeTime != null)) {
          return;
        }
        // Continues when TryAddResources returns true or when a start was requested, so a start
        // request still proceeds if no resources were added.
        if (!fortification.TryAddResources(resources, out toConvert) && !input.StartUpgrade) {
          return;
        }
        // The upgrade starts only once storage is full. Otherwise the contribution just adds to
        // the storage.
        if (input.StartUpgrade && fortification.IsFullResourcesStorage()) {
          fortification.StartUpgrade(now);
        }
      }
      // A history entry is added only when toConvert has a positive capacity.
      if (toConvert.Capacity() > 0) {
        fortification.AddResourcesHistory(new ResourceTransfer {
          Date = now,
          UserId = user.Id,
          Resources = toConvert,
        });
      }
    }
  }
}
