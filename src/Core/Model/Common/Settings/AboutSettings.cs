/*
 * Reads Android and iOS about-video URLs from the sign-in result through FeatureSettings, using
 * keys that end in a colon, and exposes a video URL to callers.
 */
using Assets.Core.Model.Common.Kayako;
using Assets.Core.Model.Gameplay.Login;
using System;

namespace Assets.Core.Model.Common.Settings
{
    public class AboutSettings
    {
        private readonly string _androidUrl;
        private readonly string _iosUrl;

        public AboutSettings(SignInResultDto dto)
        {
            _androidUrl = FeatureSettings.GetValue(dto, "about_android_video_url:");
            _iosUrl = FeatureSettings.GetValue(dto, "about_ios_video_url:");
        }

        public String VideoUrl
        {
            get
            {
                // The getter returns the Android value as it was read at construction.
                string url = null;
                url = _androidUrl;
                return url;
            }
        }
    }
}
