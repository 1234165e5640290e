/*
 * Uploads buffered log records along with the device id, device info, the skipped-record count and
 * the first record. The constructor takes the records from the log service. A null result means
 * nothing was acquired, and then neither outcome hook calls Release. On ok the service is released
 * with true and on a fault with false, pairing each successful AcquireLogs with one Release.
 */
using System.Collections.Generic;
using Assets.Core.Model.Common.Logging.Records;
using Assets.Core.Model.Common.Settings;
using Assets.Core.Model.Network.GameServer;
using Assets.Core.Model.Network.LogServer;
using Json;

namespace Assets.Core.Model.Common.Logging
{
	public class SendLogsCmd : LogCmd<SendLogsCmd.Input, Void>
	{
		public class Input {
			[Json("i")]
			public string DeviceId;
			
			[Json("s")]
			public DeviceData DeviceInfo;
			
			[Json("g")]
			public ClientLogRecord RecordFirst;
			
			[Json("r")]
			public int RecordsSkipped;
			
			[Json("d")]
			public List<ClientLogRecord> Records;
		}
		
		
		// ---------------------------------------------------------

		private readonly bool _logsAcquired;

		// ---------------------------- CONSTRUCTORS ---------------------------

		public SendLogsCmd() {
			var logs = AppModel.LogService.AcquireLogs();
			// The flag, not the list, drives the later hooks, because the records passed into
			// Input are not kept elsewhere.
			_logsAcquired = logs != null;
			
			Init("SendLogs", new Input {
				DeviceId = AppModel.Auth.ClientData.ClientGuid,
				DeviceInfo = AppModel.Settings.Device,
				RecordsSkipped = AppModel.LogService.RecordsSkipped,
				RecordFirst = AppModel.LogService.RecordFirst,
				Records = logs
			});
		}

		
		// ------------------------ OVERRIDE METHODS ------------------------
		
		
		protected override bool OnStarting()
		{
			// Returns true when nothing was acquired or logging is turned off.
			return !_logsAcquired || !AppModel.Settings.LogService.IsEnabled;
		}

		protected override void OnOk(Void result) {
			if (!_logsAcquired)
				return;

			AppModel.LogService.Release(true);
		}

		protected override void OnError(Network.GameServer.Dto.FaultDto dto) {
			if (!_logsAcquired)
				return;

			AppModel.LogService.Release(false);
		}
	}
}
