/*
 * Derives YouTube playback options from the sign-in parameters. Two flags come from exact matches
 * on parameter entries, and the server URL format is taken from the text after the first colon of
 * the entry that starts with "youtube_plugin_server_url".
 */
using Assets.Core.Model.Gameplay.Login;
using Json;

namespace Assets.Core.Model.Common.Settings
{
    public class VideoSettings
    {
        public readonly bool CanPlayYoutubeVideo;
        public readonly bool UseServerToGetLink;
        public readonly string ServerUrlFormat;

        public VideoSettings(SignInResultDto dto)
        {
            // Contains matches whole entries only, so these flags need the exact parameter text.
            CanPlayYoutubeVideo = !dto.SignInParameters.Contains("disable_youtube_plugin");
            UseServerToGetLink = dto.SignInParameters.Contains("youtube_server_get_link");
            string serverUrlFormatStr = dto.SignInParameters.Find(p => p != null && p.StartsWith("youtube_plugin_server_url"));
            if (serverUrlFormatStr != null)
            {
                // Only the first colon splits the entry, so a URL value that contains "://" is
                // kept whole; if there is no colon, ServerUrlFormat stays null.
                int index = serverUrlFormatStr.IndexOf(':');
                if (index >= 0)
                {
                    var serverUrlFormat = serverUrlFormatStr.Substring(index + 1);
                    ServerUrlFormat = serverUrlFormat;
                }
            }
        }
    }
}
