using System.Collections.Generic;
using System.Reflection;
using Assets.Core.Dependencies.Logging;
using UnityEngine;

namespace Assets.Core.Dependencies.Advertising.Adjust
{
	/// <summary>
	/// Sends events to the Adjust SDK on the Java side.
	/// </summary>
	public static class AdjustPlugin
	{
		private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		/// <summary>
		/// Each callback parameter goes with the event to the callbacks Adjust makes for it.
		/// </summary>
		public static void TrackEvent(string token, Dictionary<string, string> callbackParameters = null)
		{
			Log.Info("Adjust Track event: " + token);
			using (var adjustEvent = new AndroidJavaObject("com.adjust.sdk.AdjustEvent", token))
			{
				if (callbackParameters != null)
				{
					foreach (var parameter in callbackParameters)
						adjustEvent.Call("addCallbackParameter", parameter.Key, parameter.Value);
				}

				using (var adjust = new AndroidJavaClass("com.adjust.sdk.Adjust"))
					adjust.CallStatic("trackEvent", adjustEvent);
			}
		}
	}
}
