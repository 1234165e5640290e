/*
 * Tells the server through MarkUserSkippedTutorial that the user skipped the tutorial; it sends no
 * input, and success changes nothing on the client.
 */
using Assets.Core.Model.Network.GameServer;

namespace Assets.Core.Model.Gameplay.Tracking {
    public class TrackUserSkippedTutorialCmd : GameCmdNoResult<Void> {
        public TrackUserSkippedTutorialCmd() {
            Init("MarkUserSkippedTutorial", null);
        }

        protected override void OnOk() {
        }
    }
}
