using Assets.Core.Model.Network.GameServer;

namespace Assets.Core.Model.Common.Analytics.Commands {
	/// <summary>
	/// Tells the server what the user did with the battle of a report; the input is the id of the
	/// report's message and the reply is not used. Each action is its own server command.
	/// </summary>
	public abstract class BaseLogBattleReportCmd : GameCmdNoResult<long> {
		protected BaseLogBattleReportCmd(string method, long messageId) {
			Init(method, messageId);
		}

		protected override void OnOk() {

		}
	}
}
