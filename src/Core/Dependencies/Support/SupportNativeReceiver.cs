/*
 * MonoBehaviour that receives string messages from the native side and forwards them as C# events
 * to SupportNativeManager. The answer and permission methods drop null or empty payloads, while
 * AttachImage forwards its path unchanged.
 */
#region

using System;
using UnityEngine;

#endregion

namespace Assets.Core.Dependencies.Support
{
    internal class SupportNativeReceiver : MonoBehaviour
    {
        public event Action<string> ImagePathSelected = a => { };
        public event Action<string> KayakoConfirmPermissionReceived = a => { };
        public event Action<string> KayakoAnswerReceived = a => { };

        public void AttachImage(string filepath)
        {
            ImagePathSelected(filepath);
        }

        public void OnKayakoAnswerReceived(string json)
        {
            if (string.IsNullOrEmpty(json)) return;
            KayakoAnswerReceived(json);
        }

        public void OnKayakoConfirmPermission(string json)
        {
            if (string.IsNullOrEmpty(json)) return;
            KayakoConfirmPermissionReceived(json);
        }
    }
}
