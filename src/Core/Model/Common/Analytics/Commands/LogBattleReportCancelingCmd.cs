namespace Assets.Core.Model.Common.Analytics.Commands {
	/// <summary>
	/// Server command "LogBattleReportCanceling": the user left the battle of the report before its end.
	/// </summary>
	public class LogBattleReportCancelingCmd : BaseLogBattleReportCmd {
		public LogBattleReportCancelingCmd(long messageId)
			: base("LogBattleReportCanceling", messageId) {
		}
	}
}
