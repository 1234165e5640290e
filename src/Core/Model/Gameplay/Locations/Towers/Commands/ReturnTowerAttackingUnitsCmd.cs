/*
 * Asks the server to return the units attacking the given tower and routes the request to that
 * tower's segment; OnOk is empty, so success changes no local state.
 */
using Assets.Core.Model.Common.Analytics;
using Assets.Core.Model.Network.GameServer;
using Json;

namespace Assets.Core.Model.Gameplay.Locations.Towers.Commands {
  public class ReturnTowerAttackingUnitsCmd : GameCmdNoResult<ReturnTowerAttackingUnitsCmd.Input> {

    public class Input {
      [JsonAttribute("t")]
      public long TowerId;
    }

    public ReturnTowerAttackingUnitsCmd(long towerId) {
      EventCategory = EventCategory.Units;
      var towerSegmentId = AppModel.LocationNotes[towerId].SegmentId;
      Init("ReturnTowerAttackingUnits", new Input { TowerId = towerId }).SetSegment(towerSegmentId);
    }

    protected override void OnOk() {
    }
  }
}
