/*
 * Routes app launch parameters and deep-link URLs to handlers. Launch JSON is parsed into
 * LaunchData. If there is no URL but there is a server id, the id is raised through
 * OnServerChanged; otherwise the URL goes to ProcessDeepLink, which picks a handler by URI scheme.
 * Game-scheme links become DeepLinkData and are passed to the receivers registered for their
 * target through AddGameReceiver. The last URL is kept in RawData so ContinueDeeplink can run it
 * again.
 */
using System;
using System.Collections.Generic;
using Assets.Core.Dependencies.Build;
using Assets.Core.Dependencies.Logging;
using Assets.Core.Dependencies.Social.Viber;
using Assets.Core.Model.Common.Settings;
using Json;

namespace Assets.Core.Model.Gameplay.DeepLinking
{
    public class LaunchManager
    {
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType);

        public event Action<int> OnServerChanged;
        public bool ForceAutoOpen;

        public string RawData { get; private set; }
        public int? PreferredServerId { get; private set; }

        /// <summary>
        /// Maps a URI scheme string to its handler. The constructor fills it with two entries.
        /// </summary>
        private readonly Dictionary<string, Action<string>> _schemeActions = new Dictionary<string, Action<string>>();
        /// <summary>
        /// Keyed by the DeepLinkTarget cast to int. Each value is a multicast delegate that
        /// combines every receiver added for that target.
        /// </summary>
        private readonly Dictionary<int, Action<DeepLinkData>> _requestsProcessing = new Dictionary<int, Action<DeepLinkData>>();

        public LaunchManager()
        {
            // The game scheme is "pl" followed by the application id, and the Viber scheme is "vb"
            // followed by the Viber app id. Dictionary.Add throws if both formats produce the same
            // key.
            _schemeActions.Add(string.Format("pl{0}", BuildSettings.ApplicationId), ProcessGameDeeplink);
            _schemeActions.Add(string.Format("vb{0}", BuildSettings.ViberAppId), ViberPlugin.OnLoginFinished);
        }

        public void ProcessLaunchParamsJson(string json)
        {
            if (string.IsNullOrEmpty(json))
                return;

            var launchData = JsonMain.FromJsonStr<LaunchData>(json);

            ProcessLaunchParams(launchData);
        }

        public void ProcessLaunchParams(LaunchData data)
        {
            if (data == null)
                return;

            // When multiserver deep links are disabled, data without a URL is dropped even if it
            // carries a ServerId. When they are enabled, processing goes on so a bare server id
            // can still be applied.
            if (!IsEnableMultiserver() && string.IsNullOrEmpty(data.Url))
            {
                return;
            }

            Log.InfoFormat("Process Launch Params. Url = '{0}', ServerId = '{1}'.", data.Url, data.ServerId);
            // Both properties are overwritten before dispatch, so launch data with no ServerId
            // clears any earlier preference.
            PreferredServerId = data.ServerId;
            RawData = data.Url;

            // With an empty Url and ServerId 3, OnServerChanged(3) fires. With a Url, only
            // ProcessDeepLink runs and the id is just stored. With neither, ProcessDeepLink
            // returns at once.
            if (string.IsNullOrEmpty(data.Url) && data.ServerId.HasValue)
            {
                if (OnServerChanged != null) OnServerChanged(data.ServerId.Value);
            }
            else
            {
                ProcessDeepLink(data.Url);
            }
        }

        public void ProcessDeepLink(string url)
        {
            if (string.IsNullOrEmpty(url))
                return;

            // RawData is stored before parsing, so ContinueDeeplink can replay the URL even when
            // parsing or the handler fails.
            RawData = url;

            // A malformed or relative URL makes the Uri constructor throw. That exception and any
            // thrown by a handler are logged and swallowed. Unknown schemes are ignored, and the
            // final log line is written in every case.
            try
            {
                var uri = new Uri(url);
                Action<string> action;
                if (_schemeActions.TryGetValue(uri.Scheme, out action))
                {
                    action(url);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
            Log.Info("Deeplink was processed");
        }

        /// <summary>
        /// Replays the URL held in RawData. It does nothing when RawData is null or empty, as it is
        /// after launch data without a URL.
        /// </summary>
        public void ContinueDeeplink()
        {
            ProcessDeepLink(RawData);
        }

        /// <summary>
        /// Clears only the server preference; RawData is kept.
        /// </summary>
        public void ClearServerId()
        {
            PreferredServerId = null;
        }

        /// <summary>
        /// A second receiver for the same target is combined with +=, so all receivers run in the
        /// order they were added.
        /// </summary>
        public void AddGameReceiver(DeepLinkTarget target,  Action<DeepLinkData> action)
        {
            int t = (int)target;
            if (_requestsProcessing.ContainsKey(t))
            {
                _requestsProcessing[t] += action;
            }
            else
            {
                _requestsProcessing.Add(t, action);
            }
            Log.Info("Receiver was added");
        }

        /// <summary>
        /// Only receivers registered for the parsed link's target are invoked; a link whose target
        /// has no receiver is dropped.
        /// </summary>
        private void ProcessGameDeeplink(string url)
        {
            var deepLink = DeepLinkData.CreateFromUrlData(url);

            Action<DeepLinkData> callBack;
            if (_requestsProcessing.TryGetValue((int) deepLink.Target, out callBack))
            {
                callBack(deepLink);
            }
        }

        /// <summary>
        /// Returns true when feature settings are absent; only the explicit disabled flag turns
        /// multiserver handling off.
        /// </summary>
        private bool IsEnableMultiserver()
        {
            FeatureSettings featureSettings = AppModel.Settings.Features;
            return featureSettings == null || !featureSettings.MultiserverDeeplinkDisabled;
        }
    }
}
