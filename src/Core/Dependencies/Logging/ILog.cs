using System;

namespace Assets.Core.Dependencies.Logging
{
	/// <summary>
	/// A named logger, got from LogManager.GetLogger. The Format methods format only when their
	/// level is enabled.
	/// </summary>
	public interface ILog
	{
		void Debug(object message);

		void Info(object message);
		void InfoFormat(string format, params object[] args);

		void Warn(object message);
		void Warn(object message, Exception exception, UnityEngine.Object context = null);
		void WarnFormat(string format, params object[] args);

		void Error(object message);
		void Error(object message, Exception exception, UnityEngine.Object context = null);
		void ErrorFormat(string format, params object[] args);
	}
}
