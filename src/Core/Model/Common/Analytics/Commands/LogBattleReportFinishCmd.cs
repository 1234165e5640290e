namespace Assets.Core.Model.Common.Analytics.Commands {
	/// <summary>
	/// Server command "LogBattleReportFinish": the battle of the report played to its end.
	/// </summary>
	public class LogBattleReportFinishCmd : BaseLogBattleReportCmd {
		public LogBattleReportFinishCmd(long messageId)
			: base("LogBattleReportFinish", messageId) {
		}
	}
}
