/*
 * Probes the network after a failed game command and logs one network-error record once every
 * probe has ended. Execute builds the command list: one TestCallCmd per configured test URL plus a
 * device network-state query. It then runs them all. Each command's finished handler removes it
 * from the shared _testCommands list under _syncObject. The handler that empties the list calls
 * FinishCommand, which logs the record built from the state, the failed command's result and the
 * collected test results, then reports ok and finished.
 */
using System.Collections.Generic;
using Assets.Core.Dependencies.Helpers;
using Assets.Core.Model.Common.Logging.Records;
using Assets.Core.Model.Network.GameServer;
using Assets.Core.Model.Network.HttpServer;
using UnityEngine;
using Void = Assets.Core.Model.Network.GameServer.Void;

namespace Assets.Core.Model.Common.Logging.NetworkErrors
{
	public class LogNetworkErrorCmd : WrapperCmd
	{

		private readonly object _syncObject = new object();
		private readonly List<IHttpCmd> _testCommands;
		private NetworkState _networkState;

		private readonly LogCommandResult _commandResult;
		private readonly List<LogTestResult> _testResults;

		// --------------------------- CONSTRUCTOR ---------------------------

		public LogNetworkErrorCmd(LogCommandResult result)
			: base("LogNetwork") {
			_commandResult = result;
			_testCommands = new List<IHttpCmd>();
			_testResults = new List<LogTestResult>();
		}

		// -------------------------- OVERRIDE METHODS -------------------------

		
		public override void Execute() {
			Notifier.OnStarting();
			Notifier.OnRequestStart();

			AddTestCommands();
			AddGetStateCommand();

			// Runs over a copy, because finished handlers remove entries from _testCommands and
			// changing a List while enumerating it throws.
			foreach (var cmd in _testCommands.ToArray()) {
				cmd.Execute();
			}
		}

		private void AddGetStateCommand() {
			var getStateCmd = new GetNetworkStateCmd();
			var cmd = getStateCmd.IfOk(c => {
					// If the state query fails, _networkState keeps its default value and the
					// record is still written.
					_networkState = c.ResultDto;
				}).IfFinished(IfFinished);
			
			_testCommands.Add(cmd);
		}

		private void AddTestCommands() {
			var logSettings = AppModel.Settings.LogService;
			if (logSettings == null || logSettings.NetworkTestUrls == null)
				return;

			foreach (var url in logSettings.NetworkTestUrls) {
				var cmd = new TestCallCmd(url);
				var aCmd = cmd.IfOk(c => {
					lock (_syncObject) {
						_testResults.Add(c.Result);
					}
				}).IfError(c => {
					lock (_syncObject) {
						_testResults.Add(c.Result);
					}
				}).IfFinished(IfFinished);

				_testCommands.Add(aCmd);
			}
		}

		/// <summary>
		/// FinishCommand runs outside the lock, and only for the call that leaves the list empty.
		/// </summary>
		private void IfFinished(IHttpCmd cmd) {
			lock (_syncObject) {
				_testCommands.Remove(cmd);
				if (_testCommands.Count > 0)
					return;
			}

			FinishCommand();
		}
		
		
		// --------------------------- METHODS ---------------------------
		
		private void FinishCommand() {
			AppModel.LogService.LogRecord(ClientLogRecord.FromNetworkError(_networkState, _commandResult, _testResults));
			Notifier.OnOk();
			Notifier.OnFinished();
		}
	}
}
