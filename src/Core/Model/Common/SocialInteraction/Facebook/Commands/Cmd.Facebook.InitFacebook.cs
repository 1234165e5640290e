using System;
using System.Reflection;
using Assets.Core.Dependencies.Build;
using Assets.Core.Dependencies.Logging;
using Assets.Core.Model.Network.GameServer;
using Facebook.Unity;

namespace Assets.Core.Model.Common.SocialInteraction.Facebook.Commands
{
    /// <summary>
    /// Starts the Facebook SDK once. On success it records the SDK and login state in AppModel,
    /// then runs the subscribed callbacks.
    /// </summary>
    public class InitFacebookCmd : WrapperCmd<string>
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public InitFacebookCmd() : base("InitFacebookCmd") { }

        /// <summary>
        /// Shared by all instances and never cleared. Every callback added runs on each successful
        /// init; one added after init has already run misses it.
        /// </summary>
        private static Action _initCallbacks;

        public override void Execute()
        {
            Notifier.OnStarting();
          
            // An already initialized SDK ends as an error, the same as when Facebook may not be
            // used, so Init is never called twice.
            if (FB.IsInitialized || !AppModel.Social.Facebook.CanUseFacebook)
            {
                Notifier.OnError();
                Notifier.OnFinished();
                return;
            }

            Notifier.OnRequestStart();

            Log.Info("Call init");
            try
            {
                FB.Init(BuildSettings.FacebookAppId, true, true, true, false, true, null, "en_US", null, delegate
                {
                    AppModel.Social.Facebook.SetIfCanUse(true);

                    AppModel.Social.Facebook.SetLoginState(FB.IsLoggedIn);
                    Log.InfoFormat("Successfully inited [LoggedIn={0}]", FB.IsLoggedIn);
                    AppModel.Social.Facebook.SetIsInited(true);

                    // The model flags are set above first, so subscribers read the new state.
                    OnInit();

                    Notifier.OnOk();
                    Notifier.OnFinished();
                });
            }
            catch (Exception e)
            {
                Log.Error("Failed to init", e);

                ResultDto = e.ToString();
                Notifier.OnError();
                Notifier.OnFinished();
            }
        }

        /// <summary>
        /// подписка на каллбэк, вызываемый после инициализации
        /// </summary>
        /// <param name="callback"></param>
        public static void Subscribe(Action callback)
        {
            _initCallbacks += callback;
        }

        protected static void OnInit()
        {
            if (_initCallbacks != null)
            {
                _initCallbacks();
            }
        }
    }
}
