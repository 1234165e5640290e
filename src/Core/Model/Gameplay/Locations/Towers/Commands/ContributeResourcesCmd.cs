/*
 * Contributes resources to a tower's own upgrade, or spends gold to finish it at once. Validate
 * requires enough resources, an allowed resource mix, membership that is not just an invitation,
 * non-trial status unless the user is leader, and, for non-gold contributions, room under the
 * daily tower update limit. PreEdit deducts the requested resources and counts the non-gold
 * updates. Edit returns whatever the server did not take, updates the tower through UpdateLocation
 * and refreshes the city buyables, while Undo gives everything back. A full user refresh runs the
 * same Edit path.
 */
using Assets.Core.Dependencies.Logging;
using Assets.Core.Model.Common.Analytics;
using Assets.Core.Model.Common.Errors;
using Assets.Core.Model.Gameplay.Alliances.Data;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Network.GameServer;
using Json;
using System;
using System.Reflection;

namespace Assets.Core.Model.Gameplay.Locations.Towers.Commands {

  public class ContributeResourcesCmd : UserEditCmd<ContributeResourcesCmd.Input, Resources> {

    public class Input {
      [JsonAttribute("t")]
      public long TowerId;
      [JsonAttribute("r")]
      public Resources Resources;
      [JsonAttribute("s")]
      public bool StartUpgrade;
    }

    public ContributeResourcesCmd(long towerId, Resources resources, bool startUpgrade = false) {
      EventCategory = EventCategory.Locations;
      Init("ContributeResources",
        new Input {
          TowerId = towerId,
          Resources = resources,
          StartUpgrade = startUpgrade,
        });
    }

    /// <summary>
    /// Used only to report a tower location that cannot be found.
    /// </summary>
    private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

    protected override void Validate(UserReadGuard user, Input input) {
      if (!user.Resources.IsEnough(input.Resources)) {
        throw new ClientLogicException(ErrorCode.Generic_NotEnoughResources, "Not enough resources");
      }
      var resources = input.Resources;
      // Uses the same mix rule as the fortification contribution: equal uranium, titanite and
      // money, no biochips or black crystals, and any gold equal to the total capacity.
      if (resources.IsNegative() || resources.GoldMoney < 0 || resources.Biochips > 0 || resources.BlackCrystals > 0 || resources.GoldMoney > 0 && resources.Capacity() != resources.GoldMoney
          || resources.Uranium != resources.Titanite || resources.Uranium != resources.Money) {
        throw new ClientLogicException(ErrorCode.Generic_WrongResources, "Wrong resources");
      }
      if (!user.Alliance.UserInAlliance || user.Alliance.UserRankId == AllianceMemberRankId.Invited) {
        throw new ClientLogicException(ErrorCode.Location_UserIsNotInAlliance, "User is not in alliance");
      }
      if (user.Alliance.UserRankId != AllianceMemberRankId.Leader && user.Alliance.UserIsTrial) {
        throw new ClientLogicException(ErrorCode.Location_NotEnoughTimeInAllianceToContributeResources, "User is not enough time in alliance");
      }
      // Gold counts as zero when its absolute value is below double.Epsilon, and only such
      // contributions are subject to the daily limit.
      if (Math.Abs(resources.GoldMoney) < double.Epsilon && user.Alliance.TowerUpdatesToday >= user.Alliance.GetTowerUpdateLimit()) {
        throw new ClientLogicException(ErrorCode.Location_ExceedDailyLimitForTowerUpdates, "Tower upgrade limit exceeded");
      }
    }

    protected override void PreEdit(UserEditGuard user, Input input) {
      if (Math.Abs(input.Resources.GoldMoney) < double.Epsilon) {
        // Uses the same zero test as Validate and Undo, so the counter goes up and down in
        // matching steps.
        user.Alliance.TowerUpdatesToday++;
      }
      user.Resources.Substract(input.Resources);
    }

    protected override void Edit(UserEditGuard user, Input input, Resources resources) {
      if (input.Resources.NotEquals(resources)) {
        // Example: 100 requested and 70 taken by the server returns 30 to the user.
        user.Resources.Add(input.Resources.Clone().Substract(resources));
      }
      UpdateLocation(user, input, resources);
      user.Buying.UpdateCityBuyables();
      user.Locations.LocationsChanged.Enqueue();
    }

    protected override void EditOnFullUserRefresh(UserEditGuard user, Input input, Resources output) {
      Edit(user, input, output);
    }

    protected override bool Undo(UserEditGuard user, Input input) {
      if (Math.Abs(input.Resources.GoldMoney) < double.Epsilon) {
        user.Alliance.TowerUpdatesToday--;
      }
      user.Resources.Add(input.Resources);
      return false;
    }

    private static void UpdateLocation(UserEditGuard user, Input input, Resources resources) {
      var location = user.Locations[input.TowerId];
      if (location == null) {
        Log.Error("ContributeResourcesCmd: Location do not fineded");
        return;
      }
      var tower = location.GameData.TowerData;
      bool isGolden = input.Resources.GoldMoney > 0;
      if (isGolden) {
        // If the boost price exceeds the gold sent, the gold is returned and the tower is
        // unchanged. Otherwise the surplus is returned and the upgrade finishes. Example: with a
        // price of 40 and 50 sent, 10 comes back.
        var goldMoneyToUpgrade = user.Shop.GetTowerBoostUpgradePrice(location).GoldMoney;
        if (goldMoneyToUpgrade > input.Resources.GoldMoney) {
          user.Resources.Add(input.Resources);
        } else {
          var rest = input.Resources.GoldMoney - goldMoneyToUpgrade;
          if (rest > 0) {
            user.Resources.Add(Resources.FromGoldMoney(rest));
          }
          tower.FinishUpgrade();
          // The history entry records all the gold that was sent, including any surplus returned
          // above.
          tower.AddResourcesHistory(new ResourceTransfer {
            Date = AppModel.ServerTime.UtcNow,
            UserId = user.Id,
            Resources = input.Resources.Clone()
          });
        }

      } else {
        // No resources are added while an upgrade is already running.
        if (tower.UpgradeFinishTime != null) {
          return;
        }
        // The history records toConvert, which AddResources outputs and which can differ from the
        // amount sent.
        tower.AddResources(input.Resources, out Resources toConvert);
        tower.AddResourcesHistory(new ResourceTransfer {
          Date = AppModel.ServerTime.UtcNow,
          UserId = user.Id,
          Resources = toConvert.Clone()
        });
        if (input.StartUpgrade && tower.IsFullResourcesStorage()) {
          // With delayed upgrades enabled, a full storage starts a timed upgrade from server time.
          // Otherwise the upgrade completes immediately.
          if (AppModel.Settings.Features.Towers.DelayUpgradeEnabled) {
            tower.StartUpgrade(AppModel.ServerTime.UtcNow);
          } else {
            tower.FinishUpgrade();
          }
        }
      }
      // Reached from both paths, including when gold was returned without changes, but not after
      // the running-upgrade exit.
      AppModel.LocationNotes.Update(location);
    }
  }
}
