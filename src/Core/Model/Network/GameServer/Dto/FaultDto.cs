/*
 * Error description that comes either from server JSON (code "c", message "m") or from a client
 * exception; the serializer skips the exception and the log record.
 */
using System;
using Assets.Core.Model.Common.Errors;
using Assets.Core.Model.Common.Logging.Records;
using Json;

namespace Assets.Core.Model.Network.GameServer.Dto
{
	public class FaultDto
	{
		[JsonAttribute("c")]
		public int Code;
		
		[JsonAttribute("m")]
		public string Message;
		
		[JsonSkip]
		public Exception Exception;
	
		[JsonSkip]
		public LogCommandResult LogResult;

		public ErrorCode ErrorCode
		{
			get { return (ErrorCode) Code; }
		}
		
		public FaultDto ()
		{

		}

		public FaultDto (int code)
		{
			Code = code;
		}
		
		public FaultDto (Exception e)
		{
			// Only a ClientLogicException supplies a code; any other exception leaves Code at 0.
			var logicException = e as ClientLogicException;
			if (logicException != null)
			{
				Code = (int) logicException.Code;
			}
			
			Exception = e;
			Message = e.Message;
		}
		
		public FaultDto (LogCommandResult logResult, Exception e) : this(e)
		{
			LogResult = logResult;
		}
		
		public override string ToString ()
		{
			// When an exception is present, the text adds its type name and stack trace on extra
			// lines.
			if (Exception != null)
			{
				return string.Format("Code {0}: {1}\n{2}\n{3}", Code, Message, Exception.GetType().FullName, Exception.StackTrace);
			}
			
			return string.Format("Code {0}: {1}", Code, Message);
		}
	}
}
