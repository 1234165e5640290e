/*
 * Throttles login retries. Each error is timestamped, entries older than five minutes are dropped,
 * and a success clears them all. GetTimeout returns 0 or a fixed delay depending on how many
 * recent errors remain.
 */
using System;
using System.Collections.Generic;

namespace Assets.Core.Model.Gameplay.Login
{
	public static class LoginConnectionStatus
	{
		private const int MaxErrorsInRow = 3;
		private const int MaxTimeMinutes = 5;
		private const int Timeout = 30 * 1000;

		private static readonly List<DateTime> LastClicksTimes = new List<DateTime>();

		public static int GetTimeout()
		{
			int timeout;
			
			// The list is static and shared, so every access is locked.
			lock (LastClicksTimes)
			{
				Clear();
				// Example: four errors within five minutes give 30000; three or fewer give 0.
				timeout = (LastClicksTimes.Count <= MaxErrorsInRow ? 0 : Timeout);
			}
			
			return timeout;
		}

		public static void OnOk()
		{
			lock (LastClicksTimes)
			{
				LastClicksTimes.Clear();
			}
		}

		public static void OnError()
		{
			lock (LastClicksTimes)
			{
				Clear();
				LastClicksTimes.Add(DateTime.UtcNow);
			}
		}

		private static void Clear()
		{
			LastClicksTimes.RemoveAll(d => d < DateTime.UtcNow - TimeSpan.FromMinutes(MaxTimeMinutes));
		}
	}
}
