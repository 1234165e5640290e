/*
 * Asks the server to mutate troops at a tower using its antigen, then applies the reply to the
 * local user model. OnOk subtracts the antigen the server reports as used and appends the mutation
 * to the tower's history. It then writes the changed troops into any matching in-sector unit
 * payload, found through the units model and then through the locations model, and raises a
 * notification.
 */
using Assets.Core.Model.Common.Analytics;
using Assets.Core.Model.Network.GameServer;
using Json;
using System.Collections.Generic;

namespace Assets.Core.Model.Gameplay.Locations.Towers.Commands {
  public class MutateTroopsCmd : GameCmd<MutateTroopsCmd.Input, MutateTroopsCmd.Output> {

    public class Input {
      [JsonAttribute("l")]
      public long TowerId;

      [JsonAttribute("t")]
      public Troops.Troops Troops;
    }

    public class Output {
      [JsonAttribute("a")]
      public double AntigenUsed;

      [JsonAttribute("t")]
      public Troops.Troops ChangedTroops;

      [JsonAttribute("m")]
      public AntigenMutation Mutation;
    }

    /// <summary>
    /// Kept so that OnOk can find the tower again once the reply arrives.
    /// </summary>
    private readonly long _towerId;

    public MutateTroopsCmd(long towerId, Troops.Troops troops) {
      _towerId = towerId;
      var towerLocationNote = AppModel.LocationNotes[towerId];
      EventCategory = EventCategory.Locations;
      var command = Init("MutateTroops", new Input {
        TowerId = towerId,
        Troops = troops,
      });
      // Routes the command to the segment of the tower's location note.
      command.SetSegment(towerLocationNote.SegmentId);
    }

    protected override void OnOk(Output result) {
      using (var userEdit = AppModel.EditUser()) {
        var location = userEdit.Locations[_towerId];
        var towerData = location.GameData.TowerData;
        towerData.Antigen -= result.AntigenUsed;
        (towerData.AntigenMutationHistory ?? (towerData.AntigenMutationHistory = new List<AntigenMutation>())).Add(result.Mutation);

        // After mutationupdate UnitsPayload for report payload change
        var unitReportPayload = userEdit.Units.FindInSectorUnit(userEdit.Id, -location.Id);
        if (unitReportPayload != null) {
          unitReportPayload.TroopsPayload.Troops = result.ChangedTroops;
        }
        // for offenders (there are not units are in unitreportpayload)
        unitReportPayload = userEdit.Locations.FindInSectorUnit(location, AppModel.UserId, -location.Id);
        if (unitReportPayload != null) {
          unitReportPayload.TroopsPayload.Troops = result.ChangedTroops;
        }

        userEdit.Notifications.TroopsMutated();
      }
    }
  }
}
