/*
 * Reports an app activation to the Facebook SDK. Through FacebookWrapperCmd, the call runs only
 * once the SDK is initialized, and the outcome goes through the notifier as starting, request
 * start, then OK or error.
 */
using System;
using Assets.Core.Dependencies.Logging;
using Assets.Core.Model.Network.GameServer;
using Facebook.Unity;

namespace Assets.Core.Model.Common.SocialInteraction.Facebook.Commands
{
    public class ActivateFacebookCmd : FacebookWrapperCmd<Assets.Core.Model.Network.GameServer.Void>
    {
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        public ActivateFacebookCmd()
            : base("ActivateFacebookCmd")
        {
        }

        protected override void DeferredExecute()
        {
            Log.Info("Call activate app");
            Notifier.OnStarting();
            Notifier.OnRequestStart();
            try
            {
                FB.ActivateApp();
                Notifier.OnOk();
            }
            catch (Exception ex)
            {
                Log.Error("Failed to activate app", ex);
                Notifier.OnError();
            }
            finally
            {
                // Placed in finally so that OnFinished follows both the OK path and the error
                // path.
                Notifier.OnFinished();
            }
        }
    }
}
