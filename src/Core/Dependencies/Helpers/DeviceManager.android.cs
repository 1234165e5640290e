using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using Assets.Core.Dependencies.Build;
using Assets.Core.Dependencies.Logging;
using Assets.Core.Dependencies.Utility;
using Assets.Core.Model;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Login;
using Json;
using UnityEngine;

namespace Assets.Core.Dependencies.Helpers
{
    /// <summary>
    /// Android side of the device helper. Most members call a static method of the Java class given
    /// to AndroidCallsHelper, named by a string, so a renamed or missing Java method only shows up
    /// at runtime.
    /// </summary>
    public static class DeviceManager
    {
        /// <summary>
        /// Used both as the GameObject name created in InitReceiver and as the target passed to the
        /// plugin's asynchronous requests. Replies reach DeviceNotificationsReceiver only while the
        /// two match.
        /// </summary>
        public const string DeviceNotificationsReceiverName = "DeviceNotificationsReceiver";

        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private static readonly AndroidCallsHelper AndroidHelper = new AndroidCallsHelper("com.braredex.DeviceInfo");

        /// <summary>
        /// Set when sign-in tracking was attempted before the advertising id arrived, so the
        /// advertising-info handler sends it late. Cleared on each Initialize.
        /// </summary>
        private static bool _googleAdEarlyObtainFailed;

        /// <summary>
        /// Stays null until the plugin reports the advertising id. RequestGoogleAdvertisingId and
        /// both tracking paths depend on it.
        /// </summary>
        private static GoogleAdvertisingInfo _googleAdInfo;

        public static void Initialize()
        {
            // Must run before the two requests below so the receiver object and its handlers exist
            // when the replies come back.
            InitReceiver();

            // Both requests are asynchronous. Results arrive later as calls on
            // DeviceNotificationsReceiver, not as return values.
            AndroidHelper.CallStaticMethod("GetAdvertisingInfoAsync", DeviceNotificationsReceiverName);
            AndroidHelper.CallStaticMethod("RequestInstallInfo", DeviceNotificationsReceiverName);
        }

        public static string GetOperatingSystem()
        {
            return "Android";
        }

        public static string GetLocale()
        {
            // The plugin's locale, such as "en_US", is reduced to its language code, "en".
            return GetLocaleName(AndroidHelper.CallStaticMethod<string>("GetLocale"));
        }

        public static string GetOsVersion()
        {
            return AndroidHelper.CallStaticMethod<string>("GetOsVersion");
        }

        public static string GetDevice()
        {
            return AndroidHelper.CallStaticMethod<string>("GetModelFullName");
        }

        public static string GetDeviceCodeName()
        {
            return AndroidHelper.CallStaticMethod<string>("GetDevice");
        }

        public static string GetBundleName()
        {
            return AndroidHelper.CallStaticMethod<string>("GetBundleName");
        }

        public static string GetModelFullName()
        {
            return AndroidHelper.CallStaticMethod<string>("GetModelFullName");
        }

        public static int GetScreenWidth()
        {
            return Screen.width;
        }

        public static int GetScreenHeight()
        {
            return Screen.height;
        }

        public static float GetXDPI()
        {
            return AndroidHelper.CallStaticMethod<float>("GetXDPI");
        }

        public static float GetYDPI()
        {
            return AndroidHelper.CallStaticMethod<float>("GetYDPI");
        }

        public static string GetAndRemoveInputUrl()
        {
            return AndroidHelper.CallStaticMethod<string>("GetInputUrl");
        }

        public static bool NotificationTurnedOn()
        {
            // If the query throws, notifications are reported as on.
            try
            {
                return AndroidHelper.CallStaticMethod<bool>("GetNotificationStatus");
            }
            catch (Exception exc)
            {
                Log.Warn("Don't available on this OS version", exc);

                return true;
            }
        }

        public static NetworkState GetNetworkState()
        {
            // The plugin's int is cast without a check. An int with no matching NetworkState
            // member gives an unnamed enum value, not an error.
            return (NetworkState)AndroidHelper.CallStaticMethod<int>("GetNetworkState");
        }

        public static int GetCoresCount()
        {
            return SystemInfo.processorCount;
        }

        public static string GetCpuName()
        {
            // Null SystemInfo strings become empty so callers such as DeviceSpecificDisabler can
            // call ToLower without a null check.
            return SystemInfo.processorType ?? string.Empty;
        }

        public static string GetGpuName()
        {
            return SystemInfo.graphicsDeviceName ?? string.Empty;
        }

        public static string GetGpuVendorName()
        {
            return SystemInfo.graphicsDeviceVendor ?? string.Empty;
        }

        public static int GetGpuMemory()
        {
            // In megabytes, as SystemInfo reports it. GetDeviceMemory uses the same unit.
            return SystemInfo.graphicsMemorySize;
        }

        public static int GetDeviceMemory()
        {
            return SystemInfo.systemMemorySize;
        }

        public static string GetDeviceDataFolder()
        {
            var path = Application.persistentDataPath;
            
            if (!string.IsNullOrEmpty(path))
            {
                return path;
            }

            Log.Error("PersistentDataPath is null or empty. Try set path manually");
            // Builds the app-private path from the bundle id: "com.example.game" gives
            // "/data/data/com.example.game/files".
            return string.Format("/data/data/{0}/files", BuildSettings.BundleIdentifier);
        }

        public static string GetAdvertiserId()
        {
            return string.Empty;
        }

        public static string GetVendorId()
        {
            return string.Empty;
        }

        public static string GetDeviceUniqueIdentifier()
        {
            return string.Empty;
        }

        public static string GetModelAndProduct()
        {
            return AndroidHelper.CallStaticMethod<string>("GetModelAndProduct");
        }

        public static string GetApiLevel()
        {
            return AndroidHelper.CallStaticMethod<string>("GetApiLevel");
        }

        public static string GetIncrementalVersion()
        {
            return AndroidHelper.CallStaticMethod<string>("GetIncrementalVersion");
        }

        public static string GetAndroidId()
        {
            return AndroidHelper.CallStaticMethod<string>("GetAndroidId");
        }

        public static string GetVersionCode()
        {
            return AndroidHelper.CallStaticMethod<string>("GetVersionCode");
        }

        public static string RequestGoogleAdvertisingId()
        {
            // Returns null, not an empty string, while the id has not arrived, so callers must
            // handle null.
            if (_googleAdInfo == null)
            {
                Log.Warn("GoogleAdvertising: Google advertising id is not obtained up to the moment of SignIn");
                return null;
            }

            Log.InfoFormat("GoogleAdvertising: Google advertising id is obtained up to the moment of SignIn. {0}", _googleAdInfo.Id);
            return _googleAdInfo.Id; 
        }

        public static void TrackUserSingIn(SignInDto signInDto)
        {
            Log.Info("GoogleAdvertising: Trying to restore Android advertising id");
            // If the id is already known, tracking is sent now. Otherwise the flag makes the
            // advertising-info handler send it once the id arrives.
            if (_googleAdInfo != null)
            {
                Log.InfoFormat("GoogleAdvertising: Android advertising id is obtained just after SingIn. {0}", _googleAdInfo.Id);
                TrackUserSingIn();
            }
            else
            {
                _googleAdEarlyObtainFailed = true;
                Log.Warn("GoogleAdvertising: Failed to obtain advertising id just after SignIn");
            }
        }

        private static string GetLocaleName(string locale)
        {
            try
            {
                // Android separates language and region with '_', while CultureInfo expects '-'.
                // An unknown name or a null locale throws and falls into the catch.
                var culture = new CultureInfo(locale.Replace('_', '-'));
                var name = culture.TwoLetterISOLanguageName;

                Log.InfoFormat("Culture name from {0} to {1}", locale, culture.TwoLetterISOLanguageName);
                return name;
            }
            catch (Exception)
            {
                Log.InfoFormat("Culture name exeption for {0}! Return CurrentCulture locale.", locale);
                // The fallback is the full current culture name, such as "en-US", so the result is
                // not always two letters.
                return CultureInfo.CurrentCulture.Name;
            }
        }

        /// <summary>
        /// Expects _googleAdInfo to be set. One caller checks it for null first; the other calls
        /// this right after parsing it.
        /// </summary>
        private static void TrackUserSingIn()
        {
            // Replace with null deletes every '-'. An id "ab12-cd34" is sent as "AID=AB12CD34",
            // plus "AB12-CD34" with the dashes kept.
            var advertisingId = "AID=" + _googleAdInfo.Id.Replace("-", null).ToUpper();
            new TrackUserSignInCmd(advertisingId, _googleAdInfo.Id.ToUpper()).Execute();
        }

        private static void InitReceiver()
        {
            _googleAdEarlyObtainFailed = false;

            var receiverGameObject = PluginsHelper.CreateOrGetGameObject(DeviceNotificationsReceiverName);
            var receiver = PluginsHelper.AddComponentOrUseExists<DeviceNotificationsReceiver>(receiverGameObject);

            if (receiver != null)
            {
                receiver.AdvertisingInfoReceived += s =>
                {
                    // The payload is JSON with keys "Id" and "isLAT", mapped by
                    // GoogleAdvertisingInfo. A later arrival replaces the stored value.
                    _googleAdInfo = JsonMain.FromJsonStr<GoogleAdvertisingInfo>(s);
                    // This is the late path: sign-in already ran without the id, so tracking is
                    // sent now.
                    if (_googleAdEarlyObtainFailed)
                    {
                        Log.InfoFormat("GoogleAdvertising: After all atempts of previous send");
                        TrackUserSingIn();
                    }
                };
                receiver.InstallInfoReceived += referrerStr =>
                {
                    Log.InfoFormat("Install by referred [data={0}]", referrerStr);
                    // Stored as received. The receiver has already dropped null or empty referrers
                    // before this runs.
                    AppModel.Settings.InstallReferredUrl = referrerStr;
                };
            }
        }

        private static Dictionary<string, int> _deviceModelIndexes;

        private static string GetFriendlyIosName(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return "unknown";
            }

            switch (name)
            {
                case "AppleTV2,1":
                case "AppleTV3,1":
                case "AppleTV3,2":
                case "AppleTV5,3":
                case "iPad1,1":
                case "iPad2,1":
                case "iPad2,2":
                case "iPad2,3":
                case "iPad2,4":
                case "iPad3,1":
                case "iPad3,2":
                case "iPad3,3":
                case "iPad3,4":
                case "iPad3,5":
                case "iPad3,6":
                case "iPad4,1":
                case "iPad4,2":
                case "iPad4,3":
                case "iPad5,3":
                case "iPad5,4":
                case "iPad2,5":
                case "iPad2,6":
                case "iPad2,7":
                case "iPad4,4":
                case "iPad4,5":
                case "iPad4,6":
                case "iPad4,7":
                case "iPad4,8":
                case "iPad4,9":
                case "iPad5,1":
                case "iPad5,2":
                case "iPhone1,1":
                case "iPhone1,2":
                case "iPhone2,1":
                case "iPhone3,1":
                case "iPhone3,2":
                case "iPhone3,3":
                case "iPhone4,1":
                case "iPhone5,1":
                case "iPhone5,2":
                case "iPhone5,3":
                case "iPhone5,4":
                case "iPhone6,1":
                case "iPhone6,2":
                case "iPhone7,1":
                case "iPhone7,2":
                case "iPhone8,1":
                case "iPhone8,2":
                case "iPhone9,1":
                case "iPhone9,3":
                case "iPhone9,2":
                case "iPhone9,4":
                case "iPod1,1":
                case "iPod2,1":
                case "iPod3,1":
                case "iPod4,1":
                case "iPod5,1":
                case "iPod7,1":
                case "Watch1,1":
                case "Watch1,2":
                    if (_deviceModelIndexes == null)
                    {
                        _deviceModelIndexes = new Dictionary<string, int>()
                        {
                            {"AppleTV2,1", 0},
                            {"AppleTV3,1", 1},
                            {"AppleTV3,2", 1},
                            {"AppleTV5,3", 2},
                            {"iPad1,1", 3},
                            {"iPad2,1", 4},
                            {"iPad2,2", 4},
                            {"iPad2,3", 4},
                            {"iPad2,4", 4},
                            {"iPad3,1", 5},
                            {"iPad3,2", 5},
                            {"iPad3,3", 5},
                            {"iPad3,4", 6},
                            {"iPad3,5", 6},
                            {"iPad3,6", 6},
                            {"iPad4,1", 7},
                            {"iPad4,2", 7},
                            {"iPad4,3", 7},
                            {"iPad5,3", 8},
                            {"iPad5,4", 8},
                            {"iPad2,5", 9},
                            {"iPad2,6", 9},
                            {"iPad2,7", 9},
                            {"iPad4,4", 10},
                            {"iPad4,5", 10},
                            {"iPad4,6", 10},
                            {"iPad4,7", 11},
                            {"iPad4,8", 11},
                            {"iPad4,9", 11},
                            {"iPad5,1", 12},
                            {"iPad5,2", 12},
                            {"iPhone1,1", 13},
                            {"iPhone1,2", 14},
                            {"iPhone2,1", 15},
                            {"iPhone3,1", 16},
                            {"iPhone3,2", 16},
                            {"iPhone3,3", 16},
                            {"iPhone4,1", 17},
                            {"iPhone5,1", 18},
                            {"iPhone5,2", 18},
                            {"iPhone5,3", 19},
                            {"iPhone5,4", 19},
                            {"iPhone6,1", 20},
                            {"iPhone6,2", 20},
                            {"iPhone7,2", 21},
                            {"iPhone7,1", 22},
                            {"iPhone8,1", 23},
                            {"iPhone8,2", 24},
                            {"iPhone9,1", 25},
                            {"iPhone9,3", 25},
                            {"iPhone9,2", 26},
                            {"iPhone9,4", 26},
                            {"iPod1,1", 27},
                            {"iPod2,1", 28},
                            {"iPod3,1", 29},
                            {"iPod4,1", 30},
                            {"iPod5,1", 31},
                            {"iPod7,1", 32},
                            {"Watch1,1", 33},
                            {"Watch1,2", 33}
                        };
                    }

                    int modelIndex;
                    if (_deviceModelIndexes.TryGetValue(name, out modelIndex))
                    {
                        switch (modelIndex)
                        {
                            case 0:
                                return "Apple TV 2G";
                            case 1:
                                return "Apple TV 3G";
                            case 2:
                                return "Apple TV 4G";
                            case 3:
                                return "iPad";
                            case 4:
                                return "iPad 2";
                            case 5:
                                return "iPad 3";
                            case 6:
                                return "iPad 4";
                            case 7:
                                return "iPad Air";
                            case 8:
                                return "iPad Air 2";
                            case 9:
                                return "iPad mini 1G";
                            case 10:
                                return "iPad mini 2";
                            case 11:
                                return "iPad mini 3";
                            case 12:
                                return "iPad mini 4";
                            case 13:
                                return "iPhone";
                            case 14:
                                return "iPhone 3G";
                            case 15:
                                return "iPhone 3GS";
                            case 16:
                                return "iPhone 4";
                            case 17:
                                return "iPhone 4S";
                            case 18:
                                return "iPhone 5";
                            case 19:
                                return "iPhone 5c";
                            case 20:
                                return "iPhone 5s";
                            case 21:
                                return "iPhone 6";
                            case 22:
                                return "iPhone 6 Plus";
                            case 23:
                                return "iPhone 6s";
                            case 24:
                                return "iPhone 6s Plus";
                            case 25:
                                return "iPhone 7";
                            case 26:
                                return "iPhone 7 Plus";
                            case 27:
                                return "iPod touch";
                            case 28:
                                return "iPod touch 2G";
                            case 29:
                                return "iPod touch 3G";
                            case 30:
                                return "iPod touch 4G";
                            case 31:
                                return "iPod touch 5G";
                            case 32:
                                return "iPod touch 6G";
                            case 33:
                                return "Apple Watch";
                            default:
                                return name;
                        }
                    }
                    break;
            }

            return name;
        }

        /// <summary>
        /// Fields are matched by the JSON keys in the attributes, not by the C# names, so change
        /// both sides together.
        /// </summary>
        private class GoogleAdvertisingInfo
        {
            [JsonAttribute("Id")]
            public string Id;

            [JsonAttribute("isLAT")]
            public bool LimitAdTrackingEnabled;
        }
    }
}
