/*
 * Holds the outcome of one test request: URL, response length (-1 when there was no body) and
 * whether the URL was reachable.
 */
using System;
using Json;

namespace Assets.Core.Model.Common.Logging.Records
{
	public class LogTestResult {
		[Json("e")]
		public string ExceptionType;
		
		[Json("s")]
		public string ExceptionMessage;
		
		[Json("k")]
		public string ExceptionStackTrace;
		
		[Json("b")]
		public bool IsAvailable;
		
		[Json("l")]
		public long ResponseLength;
		
		[Json("i")]
		public string Url;
		
		public LogTestResult(string url, long responseLength) {
			IsAvailable = true;
			ResponseLength = responseLength;
			Url = url;
		}
		
		/// <summary>
		/// Runs the success constructor first, then sets IsAvailable back to false. Any call
		/// through this overload counts as unavailable, even with a null e.
		/// </summary>
		public LogTestResult(string url, long responseLength, Exception e) : this(url, responseLength) {
			IsAvailable = false;
			
			if (e != null) {
				ExceptionType = e.GetType().FullName;
				ExceptionMessage = e.Message;
				
				if (AppModel.Settings.LogService != null && AppModel.Settings.LogService.StackTraceEnabled)
					ExceptionStackTrace = e.StackTrace;
			}
		}
	}
}
