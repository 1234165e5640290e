/*
 * Hands out one cached UnityLogger per name and holds global per-level switches that every logger
 * combines with its own IsEnabled flag. The static constructor turns all levels on and routes
 * JsonMain warnings into a logger's Error method.
 */
using System;
using System.Collections.Generic;
using Json;
using UnityEngine;

namespace Assets.Core.Dependencies.Logging
{
	public static class LogManager
	{
		private static readonly object Lock;
		private static readonly Dictionary<string, UnityLogger> Loggers;

		static LogManager()
		{
			Lock = new object();
			Loggers = new Dictionary<string, UnityLogger>();
			Enable();

			var jsonlog = GetLogger( typeof(JsonMain) );
			JsonMain.WarningOccured = jsonlog.Error;
		}

		public static bool IsDebugEnabled { get; set; }
		public static bool IsInfoEnabled { get; set; }
		public static bool IsWarnEnabled { get; set; }
		public static bool IsErrorEnabled { get; set; }

		public static ILog GetLogger(Type type)
		{
			// Uses the short type name, so types with the same name in different namespaces share
			// one logger and its enable flag.
			return GetLoggerImpl(type.Name);
		}

		public static ILog GetLogger(string name)
		{
			return GetLoggerImpl(name);
		}

		private static UnityLogger GetLoggerImpl(string name)
		{
			lock (Lock)
			{
				UnityLogger logger;
				if ( !Loggers.TryGetValue(name, out logger) )
					Loggers.Add(name, logger = new UnityLogger(name));
				return logger;
			}
		}


		public static void Enable(bool enable)
		{
			IsDebugEnabled = enable;
			IsInfoEnabled  = enable;
			IsWarnEnabled  = enable;
			IsErrorEnabled = enable;
		}

		public static void Enable()  { Enable(true);  }

		public static void Disable() { Enable(false); }

		/// <summary>
		/// Creates the logger if needed, so a name can be switched off before any code asks for it.
		/// </summary>
		public static void Enable(string name, bool enable)
		{
			GetLoggerImpl(name).IsEnabled = enable;
		}

		public static void Enable(string name)  { Enable(name, true); }
		public static void Disable(string name) { Enable(name, false); }
		
		public static void Enable(bool enable, params string[] names)
		{
			foreach (var name in names)
				Enable(name, enable);
		}

		public static void Enable(params string[] names)
		{
			foreach (var name in names)
				Enable(name, true);
		}

		public static void Disable(params string[] names)
		{
			foreach (var name in names)
				Disable(name);
		}
	}
}
