namespace Assets.Core.Model.Common.Analytics.Commands {
	/// <summary>
	/// Server command "LogBattleReportOpening": the user opened the battle of the report.
	/// </summary>
	public class LogBattleReportOpeningCmd : BaseLogBattleReportCmd {
		public LogBattleReportOpeningCmd(long messageId)
			: base("LogBattleReportOpening", messageId) {
		}
	}
}
