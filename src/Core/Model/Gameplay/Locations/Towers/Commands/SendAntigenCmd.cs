/*
 * Sends antigen from one tower to another. When the server accepts, OnOk appends the returned
 * transfer to the source tower's history and subtracts the amount locally.
 */
using Assets.Core.Model.Common.Analytics;
using Assets.Core.Model.Network.GameServer;
using Json;
using System.Collections.Generic;

namespace Assets.Core.Model.Gameplay.Locations.Towers.Commands {
  public class SendAntigenCmd : GameCmd<SendAntigenCmd.Input, SendAntigenCmd.Output> {

    public class Input {
      [JsonAttribute("s")]
      public long SourceTowerId;

      [JsonAttribute("d")]
      public long DestinationTowerId;

      [JsonAttribute("a")]
      public double Antigen;
    }

    public class Output {
      [JsonAttribute("t")]
      public AntigenTransfer Transfer;
    }

    /// <summary>
    /// The requested amount, which OnOk subtracts; no amount is taken from the server reply.
    /// </summary>
    private readonly double _antigen;
    private UserRef<Location> _location;

    /// <summary>
    /// Resolves the source tower's id through a read guard and routes the command to that tower's
    /// segment.
    /// </summary>
    public SendAntigenCmd(UserRef<Location> sourceLocation, long destinationId, double antigen) {
      _location = sourceLocation;
      _antigen = antigen;
      using (var userRead = AppModel.ReadUserOrUseCurrent()) {
        var towerId = _location.Get(userRead).Id;
        var towerLocationNote = AppModel.LocationNotes[towerId];
        var command = Init("SendAntigen", new Input {
          SourceTowerId = towerId,
          DestinationTowerId = destinationId,
          Antigen = antigen,
        });
        command.SetSegment(towerLocationNote.SegmentId);
      }
    }

    protected override void OnOk(Output result) {
      using (var userEdit = AppModel.EditUser()) {
        var location = _location.Get(userEdit);
        var towerGameData = location.GameData.TowerData;
        // Creates the transfer history on the first send.
        if (towerGameData.AntigenTransferHistory == null) {
          towerGameData.AntigenTransferHistory = new List<AntigenTransfer>();
        }
        towerGameData.AntigenTransferHistory.Add(result.Transfer);
        towerGameData.Antigen -= _antigen;
        userEdit.Notifications.AntigenSent();
      }
    }
  }
}
