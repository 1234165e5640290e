/*
 * Captures a game request/response pair for the log: URL, server method, bytes read, request body
 * length, flattened response headers and any exception.
 */
using System.Collections.Generic;
using Assets.Core.Model.Network.GameServer;
using Json;

namespace Assets.Core.Model.Common.Logging.Records
{
	public class LogCommandResult
	{
		[Json("a")]
		public List<CommandAction> Actions;

		[Json("r")]
		public List<string> ResponseHeaders;

		[Json("b")]
		public long BytesRead;

		[Json("e")]
		public string ExceptionType;

		[Json("s")]
		public string ExceptionMessage;

		[Json("k")]
		public string ExceptionStackTrace;

		[Json("m")]
		public string CommandServerMethod;

		[Json("l")]
		public long RequestLength;
		
		[Json("i")]
		public string Url;

		public LogCommandResult(GameRequest request, GameResponse response, List<CommandAction> actions, System.Exception e) {
			// request and response are used without null checks, so both are required.
			Url = request.Url;
			Actions = actions;
			CommandServerMethod = request.ServerMethod;
			BytesRead = response.BytesRead;
			
			if (response.HttpHeaders != null)
			{
				ResponseHeaders = new List<string>();

				// Each header becomes one string, for example key X with values a and b gives "X:
				// a, b". Headers with no values are skipped.
				for (int i = 0; i < response.HttpHeaders.Count; i++) {
					string key = response.HttpHeaders.GetKey(i);
					string[] values = response.HttpHeaders.GetValues(key);
					if (values != null && values.Length > 0)
						ResponseHeaders.Add(string.Format("{0}: {1}", key, string.Join(", ", values)));
				}
			}

			// Without a body, RequestLength stays 0.
			if (request.HttpBody != null)
				RequestLength = request.HttpBody.Length;
			
			if (e != null) {
				ExceptionType = e.GetType().FullName;
				ExceptionMessage = e.Message;
				
				if (AppModel.Settings.LogService != null && AppModel.Settings.LogService.StackTraceEnabled)
					ExceptionStackTrace = e.StackTrace;
			}
		}
	}
}
