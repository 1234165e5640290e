/*
 * Receives string callbacks for a push token, notification counts, the end of a support session
 * and a rate-app alert result. It logs each one and forwards it to a delegate field that other
 * code sets. Every delegate is optional, and a callback with none set is only logged.
 */
using System;
using System.Reflection;
using Assets.Core.Dependencies.Logging;
using UnityEngine;

namespace Assets.Core.Dependencies.Notifications
{
	public class NotificationsReceiver : MonoBehaviour
	{
		private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		public Action<string> OnTokenReceived;
		public Action<int> OnReceiveNotificationCount;
		public Action OnSupportSessionEnded;
		public Action<string> OnAlertToRateAppResult;
		public Action OnNotificationLoaded;
		public void OnTokenReceivedCallback(string token)
		{
			// Null or empty tokens stop here, so OnTokenReceived only ever sees a non-empty
			// string.
			if (string.IsNullOrEmpty(token))
			{
				Log.Warn("Received token is null or empty! Stop processing.");
				return;
			}
			
			Log.InfoFormat("Token received: {0}", token);

			if (OnTokenReceived != null)
				OnTokenReceived.Invoke(token);
		}
		
		public void OnMessagesLoadedCallback()
		{
			Log.InfoFormat("Notification loaded");

			if (OnNotificationLoaded != null)
				OnNotificationLoaded.Invoke();
		}
		
		public void didReceiveNotificationCount(string count)
		{
			ProcessNotificationCount(count);
		}
		
		public void didReceiveInAppNotificationCount(string count)
		{
			ProcessNotificationCount(count);
		}

		public void helpshiftSessionEnded()
		{
			Log.Info("Helpshift session has ended");
			
			if (OnSupportSessionEnded != null)
				OnSupportSessionEnded.Invoke();
		}

		public void alertToRateAppAction(string message)
		{
			Log.InfoFormat("Helpshift 'RateApp' alert close with [message={0}]", message);
			
			if(OnAlertToRateAppResult != null)
				OnAlertToRateAppResult.Invoke(message);
		}

		private void ProcessNotificationCount(string countString)
		{
			Log.InfoFormat("Notification async count: {0}", countString);
			int count;
			// Counts that do not parse as an int are logged and then dropped. Both count callbacks
			// share this path.
			if(OnReceiveNotificationCount != null && int.TryParse(countString, out count))
				OnReceiveNotificationCount.Invoke(count);
		}
	}
}
