/*
 * Requests notes for a list of location ids and, on success, merges the returned notes into
 * AppModel.LocationNotes.
 */
using System.Collections.Generic;
using Assets.Core.Model.Network.GameServer;
using Json;

namespace Assets.Core.Model.Gameplay.Locations.Notes {
    public class GetLocationNotesCmd : GameCmd < GetLocationNotesCmd.Input, List <LocationNote>> {
        public GetLocationNotesCmd(List <long> locationIds) {
            Init("GetLocationNotes", new Input {
                     LocationIds = locationIds
                 });
        }
        protected override void OnOk(List <LocationNote> result) {
            AppModel.LocationNotes.Update(result);
        }
        public class Input {
            [JsonAttribute("i")]
            public List <long> LocationIds;
        }
    }
}
