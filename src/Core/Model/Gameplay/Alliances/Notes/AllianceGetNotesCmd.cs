/*
 * Server command that fetches alliance notes for a list of ids. Unless built with updateNotes
 * false, it pushes the returned notes into AppModel.AllianceNotes.
 */
using System.Collections.Generic;
using Assets.Core.Model.Network.GameServer;

namespace Assets.Core.Model.Gameplay.Alliances.Notes
{
  public class AllianceGetNotesCmd : GameCmd<List<long>, List<AllianceNote>>
  {
    private readonly bool _updateNotes;

    public AllianceGetNotesCmd(List<long> ids, bool updateNotes = true)
    {
      _updateNotes = updateNotes;
      Init("GetAllianceNotes", ids);
    }

    protected override void OnOk(List<AllianceNote> result)
    {
      // With false, the result is left out of the shared note store.
      if (_updateNotes)
        AppModel.AllianceNotes.Update(result);
    }
  }
}
