using System;
using System.Collections;
using UnityEngine;

namespace Assets.Core.Views.Base.Common
{
    public partial class VideoManager
    {
        /// <summary>
        /// Gets the video's direct link, from the link server when CallServerToGetLink is set and
        /// otherwise from the video info, and plays it in landscape. onPlayError runs when no link
        /// is found.
        /// </summary>
        private IEnumerator LoadAndPlayYoutubeVideo(string videoId, Action onPlayStart, Action onPlayError)
        {
            var useServer = CallServerToGetLink;
            var request = new WWW(string.Format(useServer ? GetLinkServerUrlFormat() : YoutubeGetVideoInfoLinkFormat, videoId));
            yield return request;

            string videoUrl = null;
            if (string.IsNullOrEmpty(request.error))
            {
                videoUrl = useServer ? request.text : GetDirectVideoUrlFromVideoInfo(request.text);
            }

            if (string.IsNullOrEmpty(videoUrl))
            {
                Log.Error("Cant play video " + videoId + ": " + request.error);
                if (onPlayError != null)
                {
                    onPlayError();
                }
                yield break;
            }

            if (onPlayStart != null)
            {
                onPlayStart();
            }

            AllowAutoRotation(true);
            Application.OpenURL(videoUrl);
            AllowAutoRotation(false);
        }
    }
}
