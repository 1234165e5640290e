/*
 * Bridges C# code to a native Android helper for support tickets. Outgoing calls go through
 * AndroidHelper static methods, and replies come back as string messages to a
 * SupportNativeReceiver component on a named GameObject. Init has to run before any reply can
 * arrive: it wires the receiver's events to private handlers, which parse the JSON and re-raise
 * typed static events or call the stored permission callback. RequestPermissions and the
 * confirmation handler share _onConfirmEvent, so only the most recent callback is kept.
 */
#region

using System;
using Assets.Core.Dependencies.Logging;
using Assets.Core.Dependencies.Utility;
using Json;
using KayakoRestApi.Core.Tickets;
using UnityEngine;

#endregion

namespace Assets.Core.Dependencies.Support
{
    public static class SupportNativeManager
    {
        #region Fields & Init

        /// <summary>
        /// Name of the receiver GameObject. Init passes it to the native side, so changing it
        /// changes where native replies are addressed.
        /// </summary>
        private const string ObjectName = "KayakoSupportManagerReceiver";
        private static readonly ILog Log = LogManager.GetLogger(typeof (SupportNativeManager));

        private static readonly AndroidCallsHelper AndroidHelper =
            new AndroidCallsHelper("com.braredex.KayakoHelper");

        /// <summary>
        /// Holds the callback of the latest RequestPermissions call and starts as a no-op, so a
        /// confirmation that arrives with no request does nothing. It is not cleared after use, so
        /// every later confirmation also reaches it.
        /// </summary>
        private static Action<bool> _onConfirmEvent = a => { };
        private static SupportNativeReceiver _nativeReceiver;

        private static bool _isInited;

        /// <summary>
        /// Events start with no-op handlers, so raising them never needs a null check.
        /// </summary>
        public static event Action<string> ImagePathSelected = a => { };
        public static event Action<int> MarkTicketAsUnread = a => { };
        public static event Action<int> TicketNeedsRating = a => { };

        /// <summary>
        /// A second call returns early on the flag, so handlers are never subscribed twice. The
        /// receiver exists and is subscribed before SetReceiver tells the native side where to send
        /// replies.
        /// </summary>
        public static void Init()
        {
            if (_isInited) return;

            var receiverGo = PluginsHelper.CreateOrGetGameObject(ObjectName, true);
            _nativeReceiver = PluginsHelper.AddComponentOrUseExists<SupportNativeReceiver>(receiverGo);

            _nativeReceiver.ImagePathSelected += NativeReceiverOnImagePathSelected;
            _nativeReceiver.KayakoAnswerReceived += NativeReceiverOnKayakoAnswerReceived;
            _nativeReceiver.KayakoConfirmPermissionReceived += NativeReceiverOnKayakoConfirmPermissionReceived;

            SetReceiver();
            _isInited = true;
        }

        #endregion

        #region NativeReceiver callbacks

        private static void NativeReceiverOnKayakoConfirmPermissionReceived(string json)
        {
            Log.InfoFormat("OnKayakoConfirmPermission received[data={0}]", json ?? "<NULL>");

            if (json == null)
            {
                Log.Error("OnKayakoConfirmPermission error. Json data is null");
                return;
            }

            // Expects JSON like {"granted":true}. A null parse result is logged, and no callback
            // fires.
            var data = json.FromJsonStr<KayakoConfirmPermissionsData>();
            if (data == null)
            {
                Log.Error("OnKayakoConfirmPermission error. Can't parse data");
                return;
            }

            _onConfirmEvent(data.Granted);
        }

        private static void NativeReceiverOnImagePathSelected(string path)
        {
            ImagePathSelected(path);
        }

        private static void NativeReceiverOnKayakoAnswerReceived(string json)
        {
            Log.InfoFormat("Received kayako answer [data={0}]", json ?? "<NULL>");

            var data = json.FromJsonStr<KayakoAnswer>();
            // Unparseable data is dropped here with no error logged; only the info line above
            // records it.
            if (data == null) return;

            // Type 0 raises MarkTicketAsUnread and type 1 raises TicketNeedsRating, both with the
            // ticket id. For example, {"ticket":42,"type":1} raises TicketNeedsRating(42), and any
            // other type is only logged.
            switch (data.Type)
            {
                case 0:
                    MarkTicketAsUnread(data.TicketId);
                    break;

                case 1:
                    TicketNeedsRating(data.TicketId);
                    break;

                default:
                    Log.Error("Unknown kayako push type");
                    break;
            }
        }

        #endregion

        #region Public

        /// <summary>
        /// JSON shape of a push message. Field names on the wire come from the Json attributes, not
        /// from the C# names.
        /// </summary>
        public class KayakoAnswer
        {
            [Json.Json("ticket")] public int TicketId;
            [Json.Json("type")] public int Type;
        }

        public class KayakoConfirmPermissionsData
        {
            [Json.Json("granted")] public bool Granted;
        }

        public static void ChooseImage()
        {
            AndroidHelper.CallStaticMethod("AttachImage");
        }

        /// <summary>
        /// Decodes the base64 contents, writes them into the device data folder and asks the native
        /// side to display that file. Path.GetFileName keeps only the last segment of the
        /// attachment name, so the file lands directly in the folder and replaces any file of the
        /// same name. Any failure, such as bad base64 or an IO error, is logged, and the native
        /// call is skipped.
        /// </summary>
        public static void ShowImage(TicketAttachment attachment)
        {
            try
            {
                byte[] data = Convert.FromBase64String(attachment.Contents);

                string imagePath = Helpers.DeviceManager.GetDeviceDataFolder();
                string fileName = System.IO.Path.GetFileName(attachment.FileName);
                string fullPath = System.IO.Path.Combine(imagePath, fileName);
                System.IO.File.WriteAllBytes(fullPath, data);

                AndroidHelper.CallStaticMethod("ShowImage", fullPath);
            }
            catch (Exception e)
            {
                Log.Error("Error at loading image from kayako", e);
            }
        }

        public static bool HasPermissions()
        {
            // Synchronous native call that returns its answer directly, unlike RequestPermissions,
            // whose result arrives later.
            return AndroidHelper.CallStaticMethod<bool>("HasKayakoPermissons");
        }

        /// <summary>
        /// The result arrives asynchronously through the confirmation handler. A second request
        /// made before the answer replaces the first callback, so the first one is never called.
        /// </summary>
        public static void RequestPermissions(Action<bool> onConfirm)
        {
            _onConfirmEvent = onConfirm;
            AndroidHelper.CallStaticMethod("RequestKayakoPermissions");
        }

        #endregion

        #region Private

        private static void SetReceiver()
        {
            AndroidHelper.CallStaticMethod("KayakoInit", ObjectName);
        }

        #endregion
    }
}
