/*
 * A server command that reports a guide button click, sending the button type under the name
 * TrackGuideButtonClick; success needs no handling.
 */
using Assets.Core.Model.Common.Analytics.Data;
using Assets.Core.Model.Network.GameServer;

namespace Assets.Core.Model.Common.Analytics.Commands {
	public class TrackGuideButtonClickCmd : GameCmdNoResult<GuideButtonType> {
		public TrackGuideButtonClickCmd(GuideButtonType type) {
			Init("TrackGuideButtonClick", type);
		}

		protected override void OnOk() {

		}
	}
}
