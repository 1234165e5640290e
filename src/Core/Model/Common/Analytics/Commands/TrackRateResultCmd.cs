/*
 * A server command that reports an application rating: the rating type, mark, good/bad verdict and
 * current user id, sent under the name TrackApplicationRate. Success needs no handling.
 */
using Json;
using Assets.Core.Model.Common.Analytics.Data;
using Assets.Core.Model.Network.GameServer;

namespace Assets.Core.Model.Common.Analytics.Commands {
	public class TrackRateResultCmd : GameCmdNoResult<TrackRateResultCmd.Input> {
		public TrackRateResultCmd(RateType type, int mark, bool isGood) {
			var name = "TrackApplicationRate";
			var input = new Input();
			input.Action = type;
			input.Mark = mark;
			input.UserId = AppModel.UserId;
			input.IsGood = isGood;

			Init(name, input);
		}

		

		/// <summary>
		/// The JSON keys come from the one-letter Json attributes, so renaming a field leaves the
		/// payload unchanged but changing a key does not.
		/// </summary>
		public class Input {
			[Json("i")] public long UserId;
			[Json("g")] public bool IsGood;
			[Json("a")] public RateType Action;
			[Json("m")] public int Mark;

		}

		protected override void OnOk() {
			
		}
	}
}
