/*
 * Asks the server to send units back from a tower slot, either the given troops or the whole slot
 * when returnAll is set. The request is routed to the segment of the tower's location note. OnOk
 * is empty, so this command changes no local state on success.
 */
using Assets.Core.Model.Common.Analytics;
using Assets.Core.Model.Gameplay.Locations.Towers;
using Assets.Core.Model.Gameplay.Units.Payloads;
using Assets.Core.Model.Network.GameServer;
using Json;

namespace Assets.Core.Model.Gameplay.Locations.Towers.Commands {
  public class ReturnUnitFromTowerSlotCmd : GameCmdNoResult<ReturnUnitFromTowerSlotCmd.Input> {

    public class Input {
      [JsonAttribute("i")]
      public long TowerId;

      [JsonAttribute("s")]
      public int SlotId;

      /// <summary>
      /// Return part or all of troops.
      /// Need for return part of troops from tower slot.
      /// </summary>
      [JsonAttribute("t")]
      public TroopsPayload TroopsPayload;

      /// <summary>
      /// Comes from the constructor's optional argument, which defaults to false.
      /// </summary>
      [JsonAttribute("r")]
      public bool ReturnAll;
    }

    public ReturnUnitFromTowerSlotCmd(long towerId, int slotId, TroopsPayload troops, bool returnAll = false) {
      EventCategory = EventCategory.Units;
      var towerSegmentId = AppModel.LocationNotes[towerId].SegmentId;
      Init("ReturnUnitFromTowerSlot",
        new Input {
          TowerId = towerId,
          SlotId = slotId,
          TroopsPayload = troops,
          ReturnAll = returnAll
        }).SetSegment(towerSegmentId);
    }

    protected override void OnOk() {
    }
  }
}
