/*
 * Sends a request to collect a mine location's resources, addressed by the mine note's id and
 * segment. On success it stamps the mine's last collection time with server time and records a
 * notification inside a user edit scope.
 */
using Assets.Core.Model.Common.Analytics;
using Assets.Core.Model.Network.GameServer;
using Json;

namespace Assets.Core.Model.Gameplay.Locations.Mines {
    public class CollectMineResourcesCmd : GameCmd < CollectMineResourcesCmd.Input, int > {
        readonly Location _location;
        public CollectMineResourcesCmd(Location location) {
            _location = location;
            // The request uses the note's Id and SegmentId, so the mine's note must already be
            // known to AppModel.LocationNotes.
            var note = AppModel.LocationNotes.GetMineById(location.Id);
            EventCategory = EventCategory.Locations;
            Init("CollectMineResources", new Input {
                     LocationId = note.Id
                 })
            .SetSegment(note.SegmentId);
        }
        protected override void OnOk(int result) {
            // The server result is ignored; the local timestamp comes from server time at the
            // moment the reply is handled.
            _location.GameData.MineData.LastCollectionTime = AppModel.ServerTime.UtcNow;
            // The using block ends the edit scope right after the notification is recorded.
            using (var user = AppModel.EditUser()) {
                user.Notifications.MineResourcesCollected();
            }
        }
        public class Input {
            [JsonAttribute("i")]
            public long LocationId;
        }
    }
}
