/*
 * Turns log calls into timestamped breadcrumbs and passes them to the advertising layer and to
 * LogAdded subscribers. A call goes through only when both the global LogManager flag for its
 * level and this logger's IsEnabled are true. Info breadcrumbs carry no stack trace, while Warn
 * and Error ones do. Error also reports a handled exception to Crittercism, deferred to the main
 * thread when called from another thread.
 */
using System;
using System.Diagnostics;
using System.Text;
using System.Threading;
using Assets.Core.Dependencies.Advertising.Crittercism;
using Assets.Core.Model;
using UnityEngine;

namespace Assets.Core.Dependencies.Logging
{
	public class UnityLogger : ILog
	{
		public readonly string Name;

		public UnityLogger(string name)
		{
			Name      = name;
			// New loggers start enabled, but output still depends on the global flags.
			IsEnabled = true;
		}

		#region ILog

		#region Predicates

		public bool IsEnabled       { get; set; }
		/// <summary>
		/// Both switches must be on. LogManager.Disable() silences every logger, and Disable(name)
		/// silences one.
		/// </summary>
		public bool IsDebugEnabled	{ get { return LogManager.IsDebugEnabled && IsEnabled; } }
		public bool IsInfoEnabled	{ get { return LogManager.IsInfoEnabled && IsEnabled; } }
		public bool IsWarnEnabled	{ get { return LogManager.IsWarnEnabled && IsEnabled; } }
		public bool IsErrorEnabled	{ get { return LogManager.IsErrorEnabled && IsEnabled; } }
		#endregion

		#region Debug

		public void Debug(object message)
		{
			if (IsDebugEnabled)
				DebugImpl(message);
		}

		public void Debug(object message, Exception exception, UnityEngine.Object context = null)
		{
			if (IsDebugEnabled)
				DebugImpl(message, exception, context);
		}

		public void DebugFormat(String format, params object[] args)
		{
			if (IsDebugEnabled)
				DebugImpl(string.Format(format, args));
		}

		public void DebugFormat(String format, object arg0)
		{
			if (IsDebugEnabled)
				DebugImpl(string.Format(format, arg0));
		}

		public void DebugFormat(String format, object arg0, object arg1)
		{
			if (IsDebugEnabled)
				DebugImpl(string.Format(format, arg0, arg1));
		}

		public void DebugFormat(String format, object arg0, object arg1, object arg2)
		{
			if (IsDebugEnabled)
				DebugImpl(string.Format(format, arg0, arg1, arg2));
		}

		public void DebugFormat(IFormatProvider provider, String format, params object[] args)
		{
			if (IsDebugEnabled)
				DebugImpl(string.Format(provider, format, args));
		}

		private void DebugImpl(object message) { }

		private void DebugImpl(object message, Exception exception, UnityEngine.Object context) { }
		#endregion

		#region Info

		public void Info(object message)
		{
			if (IsInfoEnabled)
				InfoImpl(message);
		}

		public void Info(object message, Exception exception, UnityEngine.Object context = null)
		{
			if (IsInfoEnabled)
				InfoImpl(message, exception, context);
		}

		/// <summary>
		/// The format string is expanded only after the level check passes, so a disabled level
		/// never calls string.Format.
		/// </summary>
		public void InfoFormat(String format, params object[] args)
		{
			if (IsInfoEnabled)
				InfoImpl(string.Format(format, args));
		}

		public void InfoFormat(String format, object arg0)
		{
			if (IsInfoEnabled)
				InfoImpl(string.Format(format, arg0));
		}

		public void InfoFormat(String format, object arg0, object arg1)
		{
			if (IsInfoEnabled)
				InfoImpl(string.Format(format, arg0, arg1));
		}

		public void InfoFormat(String format, object arg0, object arg1, object arg2)
		{
			if (IsInfoEnabled)
				InfoImpl(string.Format(format, arg0, arg1, arg2));
		}

		public void InfoFormat(IFormatProvider provider, String format, params object[] args)
		{
			if (IsInfoEnabled)
				InfoImpl(string.Format(provider, format, args));
		}

		private void InfoImpl(object message)
		{
			var breadcrumb = WrapMessage(message, null, false);
			LeaveBreadcrumb(breadcrumb);
		}

		private void InfoImpl(object message, Exception exception, UnityEngine.Object context)
		{
			var breadcrumb = WrapMessage(message, exception, false);
			LeaveBreadcrumb(breadcrumb);
		}
		#endregion

		#region Warn

		public void Warn(object message)
		{
			if (IsWarnEnabled)
				WarnImpl(message);
		}

		public void Warn(object message, Exception exception, UnityEngine.Object context = null)
		{
			if (IsWarnEnabled)
				WarnImpl(message, exception, context);
		}

		public void WarnFormat(String format, params object[] args)
		{
			if (IsWarnEnabled)
				WarnImpl(string.Format(format, args));
		}

		public void WarnFormat(String format, object arg0)
		{
			if (IsWarnEnabled)
				WarnImpl(string.Format(format, arg0));
		}

		public void WarnFormat(String format, object arg0, object arg1)
		{
			if (IsWarnEnabled)
				WarnImpl(string.Format(format, arg0, arg1));
		}

		public void WarnFormat(String format, object arg0, object arg1, object arg2)
		{
			if (IsWarnEnabled)
				WarnImpl(string.Format(format, arg0, arg1, arg2));
		}

		public void WarnFormat(IFormatProvider provider, String format, params object[] args)
		{
			if (IsWarnEnabled)
				WarnImpl(string.Format(provider, format, args));
		}

		private void WarnImpl(object message)
		{
			var breadcrumb = WrapMessage(message, null, true);
			LeaveBreadcrumb(breadcrumb);
		}

		private void WarnImpl(object message, Exception exception, UnityEngine.Object context)
		{
			var breadcrumb = WrapMessage(message, exception, true);
			LeaveBreadcrumb(breadcrumb);
		}
		#endregion

		#region Error

		public void Error(object message)
		{
			if (IsErrorEnabled)
				ErrorImpl(message);
		}

		public void Error(object message, Exception exception, UnityEngine.Object context = null)
		{
			if (IsErrorEnabled)
				ErrorImpl(message, exception, context);
		}

		public void ErrorFormat(String format, params object[] args)
		{
			if (IsErrorEnabled)
				ErrorImpl(string.Format(format, args));
		}

		public void ErrorFormat(String format, object arg0)
		{
			if (IsErrorEnabled)
				ErrorImpl(string.Format(format, arg0));
		}

		public void ErrorFormat(String format, object arg0, object arg1)
		{
			if (IsErrorEnabled)
				ErrorImpl(string.Format(format, arg0, arg1));
		}

		public void ErrorFormat(String format, object arg0, object arg1, object arg2)
		{
			if (IsErrorEnabled)
				ErrorImpl(string.Format(format, arg0, arg1, arg2));
		}

		public void ErrorFormat(IFormatProvider provider, String format, params object[] args)
		{
			if (IsErrorEnabled)
				ErrorImpl(string.Format(provider, format, args));
		}

		private void ErrorImpl(object message)
		{
			var breadcrumb = WrapMessage(message, null, true);
			LeaveBreadcrumb(breadcrumb);
			
			// With no exception supplied, the message itself is turned into one so the report
			// still has a type and text.
			LogToCrittercism(MessageException.Make(message));
		}

		private void ErrorImpl(object message, Exception exception, UnityEngine.Object context)
		{
			var breadcrumb = WrapMessage(message, exception, true);
			LeaveBreadcrumb(breadcrumb);
			
			// A supplied exception is reported as is. Only when it is null does the message text
			// stand in.
			LogToCrittercism(exception ?? MessageException.Make(message));
		}

		#endregion

		private class MessageException : Exception
		{
			private MessageException(string message) : base(message)
			{}

			private static readonly char[] NewLine = {'\r', '\n'};
			/// <summary>
			/// Keeps the text before the first carriage return or line feed, so "Load failed\nat
			/// step 2" becomes "Load failed". A null message gives an empty text.
			/// </summary>
			public static MessageException Make(object message)
			{
				string shortMessage;
				if (message == null)
				{
					shortMessage = string.Empty;
				}
				else
				{
					shortMessage = message.ToString();
					var newLineIdx = shortMessage.IndexOfAny(NewLine);
					if (newLineIdx >= 0)
						shortMessage = shortMessage.Substring(0, newLineIdx);
				}
				return new MessageException(shortMessage);
			}
		}
		#endregion


		private static void LogToCrittercism(Exception exception)
		{
			// On the main thread the report is made at once. Otherwise it is handed to
			// DispatchOrEnqueue with the label "Crittercism".
			if (AppModel.MainThread.IsCurrentUnsafe)
				Crittercism.LogHandledException(exception);
			else
				AppModel.MainThread.DispatchOrEnqueue( "Crittercism", () => Crittercism.LogHandledException(exception) );
		}

		/// <summary>
		/// Raised with each breadcrumb that Info, Warn and Error leave, so support tickets can carry
		/// the recent log.
		/// </summary>
		public static event Action<string> LogAdded;

		private static void LeaveBreadcrumb(string breadcrumb)
		{
			AppModel.Advertising.LeaveBreadcrumb(breadcrumb);
			// Copying the event into a local first means a handler removed between the null check
			// and the call cannot cause a null invocation.
			var handler = LogAdded;
			if (handler != null)
				handler(breadcrumb);
		}

		/// <summary>
		/// Builds "HH:mm:ss.fff (threadId[, f.frame]) - [Name]", then the message line, then the
		/// exception text and a stack trace when requested. The frame number is added only when on
		/// the main thread, where Time.frameCount is read.
		/// </summary>
		private string WrapMessage(object message, Exception ex, bool callstack)
		{
			var sb = new StringBuilder();


			var isMainThreadSafe = AppModel.MainThread.IsCurrentSafe;
			var threadId = Thread.CurrentThread.ManagedThreadId;
			// DateTime.Now gives local time, shown here with milliseconds.
			sb.Append(DateTime.Now.ToString("HH:mm:ss.fff")).Append(" (")
				.Append(threadId);
			if(isMainThreadSafe)
				sb.Append(", f.").Append( Time.frameCount );
			sb.Append(") - [").Append(Name).AppendLine("]");

			sb.AppendLine( message == null ? string.Empty : message.ToString() );

			if (ex != null)
				sb.AppendLine().AppendLine(ex.ToString());

			// Skipping 3 frames drops WrapMessage, the Impl method and the public Warn or Error
			// method, so the trace starts at the code that logged. The Format overloads sit at the
			// same depth.
			if (callstack)
				sb.AppendLine()
					.AppendLine("Logged")
					.AppendLine( new StackTrace(3, true).ToString() );

			return sb.ToString();
		}
	}
}
