using System;
using Assets.Core.Model;
using Assets.Core.Model.Gameplay;
using UnityEngine;
using Assets.Core.Dependencies.Logging;
using Json;
using System.Reflection;

namespace Assets.Core.Dependencies.Helpers
{
    /// <summary>
    /// The plugin calls these public methods by name on the object named
    /// DeviceNotificationsReceiverName, so renaming them stops delivery.
    /// </summary>
    public class DeviceNotificationsReceiver : MonoBehaviour
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public Action<string> AdvertisingInfoReceived;
        public Action<string> InstallInfoReceived;

        public void OnAdvertisingInfoReceived(string advertisindId)
        {
            Log.InfoFormat("Advertising Id received {0}", advertisindId ?? "<NULL>");

            // Null or empty payloads are dropped. A message that arrives before a handler is
            // attached is lost.
            if (!string.IsNullOrEmpty(advertisindId) && AdvertisingInfoReceived != null)
            {
                AdvertisingInfoReceived(advertisindId);
            }
        }

        public void OnInstallInfoReceived(string installInfo)
        {
            Log.InfoFormat("Install info received {0}", installInfo ?? "<NULL>");

            if (!string.IsNullOrEmpty(installInfo) && InstallInfoReceived != null)
            {
                InstallInfoReceived(installInfo);
            }
        }
    }
}
