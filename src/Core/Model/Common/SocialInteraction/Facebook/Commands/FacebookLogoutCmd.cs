/*
 * Logs the user out of the Facebook SDK and clears the cached Facebook data. When the SDK reports
 * no active login, the command ends with an error and no request start.
 */
using System;
using Assets.Core.Dependencies.Logging;
using Assets.Core.Model.Network.GameServer;
using Facebook.Unity;

namespace Assets.Core.Model.Common.SocialInteraction.Facebook.Commands
{
    public class FacebookLogoutCmd : WrapperCmd<string>
    {
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        public FacebookLogoutCmd()
            : base("FacebookLogoutCmd")
        {
        }

        public override void Execute()
        {
            Notifier.OnStarting();
            // The not-logged-in branch still reaches the OnFinished call at the end of Execute.
            if (!FB.IsLoggedIn)
            {
                Notifier.OnError();
            }
            else
            {
                Log.Info("Call logout");
                Notifier.OnRequestStart();
                bool staffSuccess;
                try
                {
                    FB.LogOut();
                    staffSuccess = true;
                }
                catch (Exception ex)
                {
                    Log.Error("Failed to logout", ex);
                    // Stores the full exception text, not only the message.
                    ResultDto = ex.ToString();
                    staffSuccess = false;
                }
                // Local state is cleared and the login flag is set to false even when LogOut
                // throws.
                AppModel.Social.Facebook.Clear();
                AppModel.Social.Facebook.SetLoginState(false);
                if (staffSuccess)
                {
                    Notifier.OnOk();
                }
                else
                {
                    Notifier.OnError();
                }
            }
            Notifier.OnFinished();
        }
    }
}
