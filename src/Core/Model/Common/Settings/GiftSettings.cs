using System.Collections.Generic;
using Json;
using Assets.Core.Model.Gameplay.Login;
using Assets.Core.Model.Gameplay;

namespace Assets.Core.Model.Common.Settings
{
    /// <summary>
    /// The keys end in ':', so prefix matching only hits the exact key. Missing or unparsable
    /// numbers keep their field defaults.
    /// </summary>
    public class GiftSettings
    {
        #region Constructors

        public GiftSettings(SignInResultDto dto)
        {
            // Null when absent or malformed, which disables gifts on Android and iOS.
            _enabledOnPlatforms = FeatureSettings.GetValueJson<List<int>>(dto, "gift_platforms:");
            MaxWrongAttempts = FeatureSettings.GetNullableValue(dto, "gift_attempts:", (string input, out int output) => { return int.TryParse(input, out output); }) ?? MaxWrongAttempts;
            BlockMinutes = FeatureSettings.GetNullableValue(dto, "gift_blockMinutes:", (string input, out double output) => double.TryParse(input, out output)) ?? BlockMinutes;
            DailyLimit = FeatureSettings.GetNullableValue(dto, "gift_dailyLimit:", (string input, out int output) => int.TryParse(input, out output));
        }

        #endregion

        #region Fields

        private readonly List<int> _enabledOnPlatforms;

        #endregion

        #region Read-only fields

        public readonly int? DailyLimit;
        public readonly int MaxWrongAttempts = 3;
        public readonly double BlockMinutes = 20;

        #endregion

        public bool IsEnabled
        {
            get { 
                // Android and iOS need their platform id in the list. Any other device type always
                // counts as enabled.
                var deviceType = AppModel.Settings.Device.DeviceType;
                if (deviceType == DeviceOSId.Android)
                {
                    return Contains(_enabledOnPlatforms, PlatformId.Android);
                }

                return deviceType != DeviceOSId.iOs || Contains(_enabledOnPlatforms, PlatformId.iOS);
            }            
        }

        private bool Contains(List<int> platforms, PlatformId platform)
        {
            return platforms != null && platforms.Contains((int)platform);
        }
    }
}
