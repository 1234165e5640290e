/*
 * Applies a black market booster that shortens the tower's own running upgrade or, when a
 * fortification type is given, that fortification's running upgrade. Validate checks that the item
 * has boost data, that the user is in an alliance and that any given type is a defined enum value.
 * PreEdit removes the active item and keeps it in _removedItem so that Undo can add it back. Edit,
 * which also runs on a full user refresh, moves the start and finish times earlier by the same
 * amount, finishes the upgrade if the new finish time is not after the normalized current time,
 * and then queues a locations-changed notification.
 */
using Assets.Core.Model.Common.Errors;
using Assets.Core.Model.Gameplay.Shop.BlackMarket;
using Assets.Core.Model.Gameplay.Shop.BlackMarket.Data;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Network.GameServer;
using Json;

namespace Assets.Core.Model.Gameplay.Locations.Towers.Commands {

  public class BoostTowerUpgradeCmd : UserEditCmd<BoostTowerUpgradeCmd.Input, Void> {

    public class Input {

      [JsonAttribute("t")]
      public long TowerId;

      [JsonAttribute("f")]
      public TowerFortificationTypeId? FortificationTypeId;

      [JsonAttribute("r")]
      public BlackMarketItemId BoostId;
    }

    /// <summary>
    /// Filled by PreEdit and read by Undo, so Undo depends on PreEdit having run earlier on the
    /// same command instance.
    /// </summary>
    private UserBmiData _removedItem;

    /// <summary>
    /// Targets the tower's own upgrade by passing a null fortification type.
    /// </summary>
    public BoostTowerUpgradeCmd(long towerId, BlackMarketItemId itemId) : this(towerId, null, itemId) { }

    public BoostTowerUpgradeCmd(long towerId, TowerFortificationTypeId? fortificationTypeId, BlackMarketItemId itemId) {
      Init("TowerManager.BoostUpgrade",
        new Input {
          TowerId = towerId,
          FortificationTypeId = fortificationTypeId,
          BoostId = itemId
        });
    }

    protected override void Validate(UserReadGuard user, Input input) {
      var item = StaticData.Current.BlackMarketData.GetType(input.BoostId);
      if (item == null || item.BoostTowerUpgradeData == null) {
        throw new ClientLogicException("Item is not upgrade booster " + input.BoostId);
      }
      if (!user.Alliance.UserInAlliance) {
        throw new ClientLogicException(ErrorCode.Location_UserIsNotInAlliance, "User is not in alliance");
      }
      // IsDefined is only consulted for a supplied value, so an integer cast to the enum that has
      // no named member is rejected here.
      if (input.FortificationTypeId != null && !System.Enum.IsDefined(typeof(TowerFortificationTypeId), input.FortificationTypeId)) {
        throw new ClientLogicException("Invalid TowerFortificationTypeId");
      }
    }

    protected override void PreEdit(UserEditGuard user, Input input) {
      // The booster is consumed locally before the server replies. The int cast shows that
      // RemoveActiveItem takes the item's numeric id.
      _removedItem = user.BlackMarket.RemoveActiveItem((int)input.BoostId);
    }

    protected override void Edit(UserEditGuard user, Input input, Void output) {
      if (input.FortificationTypeId == null) {
        UpdateTower(user, input);
      } else {
        UpdateFortification(user, input);
      }
      user.Locations.LocationsChanged.Enqueue();
    }

    protected override void EditOnFullUserRefresh(UserEditGuard user, Input input, Void output) {
      Edit(user, input, output);
    }

    protected override bool Undo(UserEditGuard user, Input input) {
      user.BlackMarket.AddItem(_removedItem);
      return false;
    }

    private void UpdateTower(UserReadGuard user, Input input) {
      var location = user.Locations[input.TowerId];
      if (location == null) {
        return;
      }
      var tower = location.GameData.TowerData;
      // If either time is missing, no upgrade is running and the method leaves the tower
      // unchanged.
      if (tower.UpgradeFinishTime == null || tower.UpgradeStartTime == null) {
        return;
      }
      var item = StaticData.Current.BlackMarketData.GetType(input.BoostId);
      if (item.BoostTowerUpgradeData == null) {
        return;
      }
      var startTime = tower.UpgradeStartTime.Value;
      var finishTime = tower.UpgradeFinishTime.Value;
      var value = item.BoostTowerUpgradeData.BoostValue;
      // Example: a coefficient booster with BoostValue 0.5 and 3600 s remaining cuts 1800 s. A
      // flat booster with value 600 cuts 600 s, whatever the remaining time.
      var toReduce = item.BoostTowerUpgradeData.IsCoefficient
        ? finishTime.Subtract(user.Normalization.Time).TotalSeconds * value
        : value;
      var newFinishTime = finishTime.AddSeconds(-toReduce);
      // Shifting the start by the same amount keeps the total duration equal to the original.
      tower.UpgradeStartTime = startTime.AddSeconds(-toReduce);
      tower.UpgradeFinishTime = newFinishTime;
      // A coefficient of 1 or more, or a flat value at least equal to the remaining time, puts the
      // finish at or before now, and the upgrade completes immediately.
      if (newFinishTime <= user.Normalization.Time) {
        tower.FinishUpgrade();
      }
    }

    private void UpdateFortification(UserReadGuard user, Input input) {
      var location = user.Locations[input.TowerId];
      if (location == null) {
        return;
      }
      var tower = location.GameData.TowerData;
      // If the tower has no fortification of the requested type, the result is null and the method
      // exits below.
      var fortification = tower.FortificationData.Fortifications.Find(f => f.TypeId == input.FortificationTypeId);
      if (fortification == null) {
        return;
      }
      if (fortification.StartUpgradeTime == null || fortification.FinishUpgradeTime == null) {
        return;
      }
      var item = StaticData.Current.BlackMarketData.GetType(input.BoostId);
      if (item.BoostTowerUpgradeData == null) {
        return;
      }
      var startTime = fortification.StartUpgradeTime.Value;
      var finishTime = fortification.FinishUpgradeTime.Value;
      var value = item.BoostTowerUpgradeData.BoostValue;
      // Uses the same reduction rule as UpdateTower, applied to the fortification's own start and
      // finish times.
      var toReduce = item.BoostTowerUpgradeData.IsCoefficient
        ? finishTime.Subtract(user.Normalization.Time).TotalSeconds * value
        : value;
      var newFinishTime = finishTime.AddSeconds(-toReduce);
      fortification.StartUpgradeTime = startTime.AddSeconds(-toReduce);
      fortification.FinishUpgradeTime = newFinishTime;
      if (newFinishTime <= user.Normalization.Time) {
        fortification.FinishUpgrade();
      }
    }
  }
}
