/*
 * Records one timestamped step of a command, with optional exception details. The Add extension
 * appends an entry only while the log service is enabled and otherwise drops it.
 */
using System;
using Json;
using Void = Assets.Core.Model.Network.GameServer.Void;

namespace Assets.Core.Model.Common.Logging.Records
{
	public class CommandAction
	{
		[Json("t")]
		public DateTime Time;

		[Json("a")]
		public CommandActionType Type;

		[Json("e")]
		public string ExceptionType;

		[Json("s")]
		public string ExceptionMessage;
		
		[Json("k")]
		public string ExceptionStackTrace;
		
		public CommandAction(CommandActionType type, Exception e) {
			// Uses server time while AppModel is active and falls back to the device UTC clock
			// otherwise, so entries in one list may come from different clocks.
			Time = AppModel.IsActive ? AppModel.ServerTime.UtcNow : DateTime.UtcNow;
			Type = type;
			
			if (e != null) {
				ExceptionType = e.GetType().FullName;
				ExceptionMessage = e.Message;
				
				// The stack trace is kept only when enabled in settings; otherwise it stays null.
				if (AppModel.Settings.LogService != null && AppModel.Settings.LogService.StackTraceEnabled)
					ExceptionStackTrace = e.StackTrace;
			}
		}
	}
	
	public static class CommandActionExtensions
	{
		public static void Add(this System.Collections.Generic.List<CommandAction> actions,  
							   CommandActionType type, 
							   System.Exception e = null) 
		{
			if (AppModel.Settings.LogService != null && AppModel.Settings.LogService.IsEnabled)
				actions.Add(new CommandAction(type, e));
			
		}
	}
	
}
