/*
 * Fills the about screen's bound text fields each time the context is enabled. These are a device
 * report, the user id, the build version and a settings summary. It also opens the privacy policy
 * and the terms page through the platform's URL handler. TypeInfo is a plain data holder with no
 * behavior in this class.
 */
namespace Assets.Mobile.ViewModel.Base.Forms.Settings
{
    using System;
    using System.Text;
    using Assets.Core.Dependencies.Build;
    using Core.Model;
    using Core.Model.Common.Settings;
    using Core.ViewModel.Common.Contextes;
    using Core.ViewModel.Common.Contextes.Core;
    using UnityEngine;

    public class AboutContext: SimpleContext
    {
        public readonly StringProperty DeviceInfo = new StringProperty();
        public readonly StringProperty UserId = new StringProperty();
        public readonly StringProperty Version = new StringProperty();
        public readonly StringProperty HiddenInfo = new StringProperty();

        /// <summary>
        /// Values are rebuilt on every enable, so they reflect the settings at the moment the
        /// screen is shown. The report has one labeled line per device field, and Unity's
        /// SystemInfo memory sizes are in megabytes.
        /// </summary>
        protected override void OnEnabled()
        {
            var deviceData = AppModel.Settings.Device;
            DeviceInfo.Set(new StringBuilder().AppendLine("Device: " + deviceData.Device)
                                              .AppendLine("DeviceType: " + deviceData.DeviceType)
                                              .AppendLine("DeviceLocale: " + deviceData.DeviceLocale)
                                              .AppendLine("ModelAndProduct: " + deviceData.ModelAndProduct)
                                              .AppendLine("OperatingSystem: " + deviceData.OperatingSystem)
                                              .AppendLine("OsVersion: " + deviceData.OsVersion)
                                              .AppendLine("PushNotificationsToken: " + deviceData.PushNotificationsToken)
                                              .AppendLine("VendorIdentifier: " + deviceData.VendorIdentifier)
                                              .AppendLine("IncrementalVersion: " + deviceData.IncrementalVersion)
                                              .AppendLine("AdvertiserIdentifier: " + deviceData.AdvertiserIdentifier)
                                              .AppendLine("ApiLevel: " + deviceData.ApiLevel)
                                              .AppendLine("RAM: " + SystemInfo.systemMemorySize)
                                              .AppendLine("Graphics memory: " + SystemInfo.graphicsMemorySize)
                                              .ToString());

            // Shows the logged-in user id with a fixed label.
            UserId.Set(string.Format("UserID: {0}", AppModel.UserId));

            // Prefixes the bundle version from the build settings with "v.".
            Version.Set(string.Format("v.{0}", BuildSettings.BundleVersion));

            // Uses the settings object's own text formatting of user info.
            HiddenInfo.Set(AppModel.Settings.ToUserInfoString());
        }

        /// <summary>
        /// Application.OpenURL passes the address to the platform, which usually opens it in the
        /// system browser and takes the player out of the app.
        /// </summary>
        public void OnPrivacyPolicy()
        {
            Application.OpenURL("http://company.braredex.example/privacy-policy/");
        }

        public void OnTermsAndConditions()
        {
            Application.OpenURL("http://company.braredex.example/terms-of-use/");
        }

        // ReSharper disable once ClassNeverInstantiated.Local
        public class TypeInfo
        {
            // ReSharper disable once MemberHidesStaticFromOuterClass
            public Type Type;
            /// <summary>
            /// Count and TotalBytes are plain fields with no logic attached in this class.
            /// </summary>
            public long Count;
            public long TotalBytes;
        }
    }
}
