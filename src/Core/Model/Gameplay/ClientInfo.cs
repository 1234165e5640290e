/*
 * Gathers a snapshot of the device, the build and local settings into one JSON object, together
 * with every user id the auth model knows per cluster. Every field is filled once in the
 * constructor from DeviceData, DeviceManager, BuildSettings and AppModel; nothing in this class
 * updates it later.
 */
using System.Collections.Generic;
using Assets.Core.Dependencies.Build;
using Assets.Core.Dependencies.Helpers;
using Assets.Core.Model.Common.Settings;
using Assets.Core.Model.Gameplay.Users;
using Json;

namespace Assets.Core.Model.Gameplay {
    public class ClientInfo {
        /// <summary>
        /// Entries serialize as their own objects, so their "c" key does not clash with the one
        /// used by ClientVersion.
        /// </summary>
        public class UserInfo {
            [Json("c")]
            public int ClusterId;

            [Json("u")]
            public string UserSocialId;
        }

        [Json("i")]
        public PlatformId PlatformId;

        [Json("v")]
        public string PlatformVersion;

        [Json("n")]
        public string DeviceName;

        [Json("cn")]
        public string DeviceCodeName;

        [Json("a")]
        public string DeviceAdvertisingId;

        [Json("l")]
        public string DeviceLocale;

        [Json("cc")]
        public int CoresCount;

        [Json("pn")]
        public string CpuName;

        [Json("gn")]
        public string GpuName;

        [Json("gm")]
        public int GpuMemory;

        [Json("dm")]
        public int DeviceMemory;

        [Json("ab")]
        public LocalSettingState AnimationEnabled;

        [Json("hde")]
        public LocalSettingState HdEnabled;

        [Json("fps")]
        public int Fps;

        [Json("ui")]
        public List<UserInfo> UserInfos;

        [Json("dui")]
        public string DeviceUniqueIdentifier;

        [Json("c")]
        public string ClientVersion;

        [Json("r")]
        public long ClientRevision;

        [Json("wsg")]
        public int IntroSceneGroup;

        [Json("url")]
        public string InputUrl;

        [Json("nt")]
        public bool NotificationTurnedOn;

        [Json("b")]
        public string ApplicationClientName;

        [Json("x")]
        public int ScreenPixelsX;

        [Json("y")]
        public int ScreenPixelsY;

        [Json("dx")]
        public float DPIX;

        [Json("dy")]
        public float DPIY;

        public ClientInfo(DeviceData device, string advertisingId) {
            // PlatformId is set only for iOS and Android devices; any other DeviceType leaves the
            // field at its enum default.
            if(device.DeviceType == DeviceOSId.iOs) {
                PlatformId = PlatformId.iOS;
            } else if (device.DeviceType == DeviceOSId.Android) {
                PlatformId = PlatformId.Android;
            }

            PlatformVersion = device.OsVersion;
            DeviceName = device.Device;
            DeviceCodeName = device.DeviceCodeName;
            DeviceAdvertisingId = advertisingId;
            DeviceLocale = DeviceManager.GetLocale();
            CoresCount = DeviceManager.GetCoresCount();
            CpuName = DeviceManager.GetCpuName();
            GpuName = DeviceManager.GetGpuName();
            GpuMemory = DeviceManager.GetGpuMemory();
            DeviceMemory = DeviceManager.GetDeviceMemory();
            AnimationEnabled = AppModel.Settings.GetAnimationLocalState();
            HdEnabled = AppModel.Settings.GetHdModeLocalState();
            // Average frame rate as kept by the settings model.
            Fps = AppModel.Settings.AverageFps;
            DeviceUniqueIdentifier = DeviceManager.GetDeviceUniqueIdentifier();
            ClientVersion = BuildSettings.BundleVersion;
            // The revision is always sent as 0.
            ClientRevision = 0;
            ApplicationClientName = BuildSettings.BundleIdentifier;
            IntroSceneGroup = AppModel.Settings.IntroGroup;
            // The right side of ?? is evaluated lazily, so GetAndRemoveInputUrl is called only
            // when AppModel.Launch.RawData is null.
            InputUrl = AppModel.Launch.RawData ?? DeviceManager.GetAndRemoveInputUrl();
            // True only with a non-empty push token and the device switch on; && skips the device
            // query when there is no token.
            NotificationTurnedOn = !string.IsNullOrEmpty(AppModel.Settings.Device.PushNotificationsToken) && DeviceManager.NotificationTurnedOn();
            ScreenPixelsX = DeviceManager.GetScreenWidth();
            ScreenPixelsY = DeviceManager.GetScreenHeight();
            DPIX = DeviceManager.GetXDPI();
            DPIY = DeviceManager.GetYDPI();

            // Flattens the cluster map into one entry per id: cluster 1 with ids x and y plus
            // cluster 2 with id z gives three entries, (1, x), (1, y) and (2, z).
            UserInfos = new List<UserInfo>();
            foreach(var pair in AppModel.Auth.GetUserIdsByClusters()) {
                foreach(var id in pair.Value) {
                    UserInfos.Add(new UserInfo {ClusterId = pair.Key, UserSocialId = id});
                }
            }
        }
    }
}
