/*
 * Buys a paid unit slot in a tower that the user's alliance occupies. Validate checks the feature
 * flag and the slot table, the occupying alliance, the slot definition for the tower's level and
 * the user's resources, and it stores the static price in _price. PreEdit marks the slot as bought
 * and deducts that price before the server replies. Edit returns the difference if the server
 * reports another price, and Undo returns the full price and clears the bought flag. PreEdit, Edit
 * and Undo all read _price, so Validate must run before them.
 */
using Assets.Core.Model.Common;
using Assets.Core.Model.Common.Errors;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Network.GameServer;
using Json;

namespace Assets.Core.Model.Gameplay.Locations.Towers.Commands {
  public class BuyTowerUnitSlotCmd : UserEditCmd<BuyTowerUnitSlotCmd.BuyTowerSlotDto, BuyTowerUnitSlotCmd.BuyTowerSlotResultDto> {

    public class BuyTowerSlotDto {
      [JsonAttribute("i")]
      public long TowerId;
      [JsonAttribute("s")]
      public int SlotId;
    }

    public class BuyTowerSlotResultDto {
      [JsonAttribute("p")]
      public Resources Price;
    }

    /// <summary>
    /// Resolved again against each guard passed in, so every step reads the tower from the current
    /// user model.
    /// </summary>
    private UserRef<Location> _location;
    private Resources _price;

    public BuyTowerUnitSlotCmd(UserRef<Location> location, int slotId) {
      _location = location;
      // Opens a read guard only to resolve the tower id for the request payload.
      using (var userRead = AppModel.ReadUserOrUseCurrent()) {
        var tower = location.Get(userRead);
        Init("BuyTowerUnitSlot", new BuyTowerSlotDto {
          SlotId = slotId,
          TowerId = tower.Id,
        });
      }
    }

    protected override void Validate(UserReadGuard user, BuyTowerSlotDto input) {
      var features = AppModel.Settings.Features;
      var towers = Static.StaticData.Current.TowerData;
      var data = towers.TowerUnitSlotsByLevel;
      if (!features.Towers.DefenderLimitEnabled || data == null) {
        throw new ClientLogicException("Tower limits are not supported by application");
      }
      var location = _location.Get(user);
      var gamedata = location.GameData;
      var towerdata = gamedata.TowerData;
      if (towerdata == null) {
        throw new ClientLogicException("Location is not a tower");
      }
      if (!gamedata.OccupantAllianceId.HasValue) {
        throw new ClientLogicException(ErrorCode.Location_TowerIsNotOccupied, "Tower is not occupied");
      }
      var alliance = user.Alliance;
      // The check fails both when the user has no alliance and when the user's alliance differs
      // from the occupant.
      if (!alliance.UserAllianceId.HasValue || alliance.UserAllianceId.Value != gamedata.OccupantAllianceId.Value) {
        throw new ClientLogicException(ErrorCode.Location_TowerIsNotOccupied, "Tower is not occupied.");
      }
      // Tower levels start at 1, so level 1 maps to index 0. Level 0, or a level beyond the table,
      // is rejected.
      var towerLevelIndex = towerdata.Level - 1;
      if (towerLevelIndex < 0 || towerLevelIndex >= data.Length) {
        throw new ClientLogicException(ErrorCode.Location_TowerNoSlotsForCurrentTowerLevel, "No slots available for current tower level");
      }
      var slotData = towers.GetUnitSlot(towerLevelIndex, input.SlotId);
      // Free slots cannot be bought, so they are reported as not found.
      if (slotData == null || slotData.IsPayFree()) {
        throw new ClientLogicException(ErrorCode.Location_TowerSlotNotFound, "Requested slot not found");
      }
      _price = slotData.Price;
      var towerSlot = towerdata.GetUnitSlot(input.SlotId);
      if (towerSlot == null) {
        throw new ClientLogicException(ErrorCode.Location_TowerSlotNotFound, "Tower slot not found");
      }
      if (towerSlot.Bought) {
        throw new ClientLogicException(ErrorCode.Location_TowerSlotIsAlreadyBought, "Slot is already bought");
      }
      if (!user.Resources.IsEnough(_price)) {
        throw new ClientLogicException(ErrorCode.Generic_NotEnoughResources, "Not enough resources");
      }
    }

    protected override void PreEdit(UserEditGuard user, BuyTowerSlotDto input) {
      var location = _location.Get(user);
      var slot = location.GameData.TowerData.GetUnitSlot(input.SlotId);
      slot.Bought = true;
      user.Resources.Substract(_price);
      user.Locations.LocationsChanged.Enqueue();
    }

    protected override void Edit(UserEditGuard user, BuyTowerSlotDto input, BuyTowerSlotResultDto output) {
      // Example: PreEdit deducted 100 and the server reports 80, so the 20 difference goes back to
      // the user.
      if (_price.NotEquals(output.Price)) {
        user.Resources.Add(_price.Substract(output.Price));
      }
    }

    protected override bool Undo(UserEditGuard user, BuyTowerSlotDto input) {
      // Reverses both effects of PreEdit: the price is refunded and the slot is marked as not
      // bought.
      user.Resources.Add(_price);
      var location = _location.Get(user);
      var slot = location.GameData.TowerData.GetUnitSlot(input.SlotId);
      slot.Bought = false;
      user.Locations.LocationsChanged.Enqueue();
      return false;
    }
  }
}
