/*
 * Builds a GetOwnLocations request for the given location ids within one segment and, when the
 * server answers ok, passes the returned user notes to AppModel.UserNotes.Update.
 */
using System.Collections.Generic;
using Assets.Core.Model.Network.GameServer;
using Json;

namespace Assets.Core.Model.Gameplay.Locations {
	public class GetOwnLocationsFromSegmentCmd : GameCmd<GetOwnLocationsFromSegmentCmd.Input, GetOwnLocationsFromSegmentCmd.Output> {
		public GetOwnLocationsFromSegmentCmd(List<long> ids, int segmentId) {
			const string cmd = "GetOwnLocations";
			var input = new Input {
				LocationIds = ids,
			};
			// SetSegment is chained onto the object Init returns, so the segment is set after the
			// command name and input.
			Init(cmd, input).SetSegment(segmentId);
		}

		protected override void OnOk(Output result) {
			AppModel.UserNotes.Update(result.UserNotes);
		}

		public class Input {
			[Json("l")] public List<long> LocationIds;
		}

		public class Output {
			[Json("l")] public List<Location> Locations;
			[Json("u")] public List<Users.Notes.UserNote> UserNotes;
		}
	}
}
