/*
 * Checks YouTube video settings in AppModel.Settings, validates arguments and starts the
 * LoadAndPlayYoutubeVideo coroutine on a component supplied by the caller. It also parses
 * query-style strings to pull the first direct stream URL out of a video info response, and can
 * force landscape orientation and restore the orientation it saved.
 */
using Assets.Core.Dependencies.Logging;
using Assets.Core.Model;
using Assets.Core.Dependencies.Helpers;
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Assets.Core.Views.Base.Common
{
    public partial class VideoManager
    {
        /// <summary>
        /// Logger keyed by the declaring type, found through reflection.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Format string whose {0} is replaced by the video id.
        /// </summary>
        private const string YoutubeGetVideoInfoLinkFormat = "https://www.youtube.com/get_video_info?&video_id={0}";
        /// <summary>
        /// Saved by AllowAutoRotation(true) and restored by AllowAutoRotation(false).
        /// </summary>
        private ScreenOrientation _orientation;

        public bool IsAvaliable
        {
            get
            {
                // Any missing link in the settings chain disables the feature.
                if (AppModel.Settings == null || AppModel.Settings.Features == null || AppModel.Settings.Features.Video == null)
                {
                    return false;
                }
                return AppModel.Settings.Features.Video.CanPlayYoutubeVideo;
            }
        }

        public bool CallServerToGetLink
        {
            get
            {
                if (AppModel.Settings == null || AppModel.Settings.Features == null || AppModel.Settings.Features.Video == null)
                {
                    return false;
                }
                return AppModel.Settings.Features.Video.UseServerToGetLink;
            }
        }

        public void PlayYoutubeVideo(MonoBehaviour processor, string videoId, Action onPlayStart = null, Action onPlayError = null)
        {
            // Each early return only logs, and neither callback is invoked.
            if (!IsAvaliable)
            {
                Log.Warn("Play youtube video functionality is disabled.");
                return;
            }

            if (string.IsNullOrEmpty(videoId))
            {
                Log.Error("Cant play video: Video id is null or empty.");
                return;
            }

            if (processor == null)
            {
                Log.Error("Cant play video: MonoBegaviour processor is null");
                return;
            }

            // The coroutine runs on the caller's component, so it stops if that component's
            // GameObject is destroyed or deactivated.
            processor.StartCoroutine(LoadAndPlayYoutubeVideo(videoId, onPlayStart, onPlayError));
        }

        private static string GetLinkServerUrlFormat()
        {
            if (AppModel.Settings == null ||
                AppModel.Settings.Features == null ||
                AppModel.Settings.Features.Video == null ||
                string.IsNullOrEmpty(AppModel.Settings.Features.Video.ServerUrlFormat))
            {
                return string.Empty;
            }
            return AppModel.Settings.Features.Video.ServerUrlFormat;
        }

        /// <summary>
        /// Parses the info string, URL-decodes its url_encoded_fmt_stream_map value, splits it on
        /// commas into stream entries and returns the decoded url of the first entry. A map that
        /// decodes to "url=u1&amp;itag=1,url=u2" yields u1. A missing map gives an empty string,
        /// and an entry without a url key throws KeyNotFoundException.
        /// </summary>
        public static string GetDirectVideoUrlFromVideoInfo(string videoInfoStr)
        {
            var links = new List<string>();
            string directUrl;
            Dictionary<string, string> data = ParseUrl(videoInfoStr);
            if (!data.TryGetValue("url_encoded_fmt_stream_map", out directUrl))
            {
                return string.Empty;
            }
            string decoded = UrlUtils.UrlDecode(directUrl);
            string[] split = decoded.Split(new[] { ',' });
            foreach (string s in split)
            {
                Dictionary<string, string> video = ParseUrl(s);
                string url = UrlUtils.UrlDecode(video["url"]);
                links.Add(url);
            }
            return links.FirstOrDefault();
        }

        /// <summary>
        /// Splits on '&amp;' and then at the first '='. Pieces without '=' are skipped, values stay
        /// encoded, and later duplicate keys overwrite earlier ones. "a=1&amp;b&amp;c=x=y&amp;a=2"
        /// gives a as "2" and c as "x=y".
        /// </summary>
        public static Dictionary<string, string> ParseUrl(string url)
        {
            var result = new Dictionary<string, string>();

            string[] parts = url.Split('&');

            foreach (string part in parts)
            {
                int idx = part.IndexOf("=", StringComparison.Ordinal);
                if (idx < 0)
                {
                    continue;
                }
                string key = part.Substring(0, idx);
                string value = part.Substring(idx + 1);
                result[key] = value;
            }

            return result;
        }

        private void AllowAutoRotation(bool status)
        {
            // True saves the current orientation and forces LandscapeLeft; false puts the saved
            // one back.
            if (status)
            {
                _orientation = Screen.orientation;
                Screen.orientation = ScreenOrientation.LandscapeLeft;
            }
            else
            {
                Screen.orientation = _orientation;
            }
        }
    }
}
