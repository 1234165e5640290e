using System;
using System.Reflection;
using Assets.Core.Dependencies.Logging;
using Assets.Core.Model.Network.GameServer;
using Facebook.Unity;

namespace Assets.Core.Model.Common.SocialInteraction.Facebook.Commands
{
    /// <summary>
    /// Fetches deferred app link data from the Facebook mobile SDK and exposes the raw result as
    /// ResultDto.
    /// </summary>
    public class SetDeferredFacebookAppLinkDataCmd : FacebookWrapperCmd<IAppLinkResult>
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public SetDeferredFacebookAppLinkDataCmd() : base("SetDeferredFacebookAppLinkData")
        {
        }

        protected override void DeferredExecute()
        {
            Notifier.OnStarting();
            Notifier.OnRequestStart();
            try
            {
                FB.Mobile.FetchDeferredAppLinkData(OnFbCommandFinish);
            }
            catch (Exception ex)
            {
                Log.Error("Failed to set deferred app link data", ex);
                Notifier.OnError();
                Notifier.OnFinished();
            }
        }

        /// <summary>
        /// Every SDK result is reported as OK, including one carrying an error. Callers must
        /// inspect ResultDto.
        /// </summary>
        private void OnFbCommandFinish(IAppLinkResult result)
        {
            ResultDto = result;
            Notifier.OnOk();
            Notifier.OnFinished();
        }
    }
}
