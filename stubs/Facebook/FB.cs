// Stand-in for the Facebook SDK's entry point (Facebook.Unity.FB): a sign-in service that is never
// logged in. Init completes; every call that would reach Facebook answers through its callback as
// cancelled, with no access token; a Graph API call, which needs a logged-in user, with an error.
// The answers come on the engine's next frame, as the SDK's do.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Facebook.Unity
{
    public static class FB
    {
        private const string NotLoggedIn = "The user is not logged in";

        public static bool IsInitialized { get; private set; }

        public static bool IsLoggedIn
        {
            get { return false; }
        }

        public static void Init(string appId, bool cookie, bool logging, bool status, bool xfbml, bool frictionlessRequests,
            string authResponse, string javascriptSdkLocale, HideUnityDelegate onHideUnity, InitDelegate onInitComplete)
        {
            IsInitialized = true;
            if (onInitComplete != null)
            {
                onInitComplete();
            }
        }

        public static void ActivateApp()
        {
        }

        public static void LogAppEvent(string logEvent, float? valueToSum, Dictionary<string, object> parameters)
        {
        }

        public static void LogInWithReadPermissions(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
        {
            Cancel(callback);
        }

        public static void LogInWithPublishPermissions(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
        {
            Cancel(callback);
        }

        public static void LogOut()
        {
        }

        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback, IDictionary<string, string> formData = null)
        {
            Cancel(callback, NotLoggedIn);
        }

        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback, WWWForm formData)
        {
            Cancel(callback, NotLoggedIn);
        }

        public static void AppRequest(string message, IEnumerable<string> to, IEnumerable<object> filters, IEnumerable<string> excludeIds,
            int? maxRecipients, string data, string title, FacebookDelegate<IAppRequestResult> callback)
        {
            Cancel(callback);
        }

        public static void AppRequest(string message, OGActionType actionType, string objectId, IEnumerable<string> to, string data,
            string title, FacebookDelegate<IAppRequestResult> callback)
        {
            Cancel(callback);
        }

        public static void FeedShare(string toId, Uri link, string linkName, string linkCaption, string linkDescription, Uri picture,
            string mediaSource, FacebookDelegate<IShareResult> callback)
        {
            Cancel(callback);
        }

        private static void Cancel<T>(FacebookDelegate<T> callback, string error = null) where T : IResult
        {
            if (callback == null)
            {
                return;
            }
            if (_answers == null)
            {
                var sdk = new GameObject("UnityFacebookSDKPlugin");
                UnityEngine.Object.DontDestroyOnLoad(sdk);
                _answers = sdk.AddComponent<Answers>();
            }
            _answers.Pending.Enqueue(() => callback((T) (IResult) new CancelledResult(error)));
        }

        private static Answers _answers;

        /// <summary>
        /// As the SDK's own object does, answers the calls on the engine's next frame, after the
        /// call has returned.
        /// </summary>
        private class Answers : MonoBehaviour
        {
            public readonly Queue<Action> Pending = new Queue<Action>();

            private void Update()
            {
                while (Pending.Count > 0)
                {
                    Pending.Dequeue()();
                }
            }
        }

        public static class Mobile
        {
            public static void FetchDeferredAppLinkData(FacebookDelegate<IAppLinkResult> callback)
            {
                Cancel(callback);
            }
        }
    }
}
