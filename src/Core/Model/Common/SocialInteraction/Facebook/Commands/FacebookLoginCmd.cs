/*
 * Performs a Facebook SDK login with either read or publish permissions and reports the result
 * through the notifier. Execute checks initialization and starts the SDK call. LogInCallback then
 * sorts the result into success, cancel or failure, updates the shared login state for everything
 * except a cancel, and finishes the command. ResultDto carries the error text to callers such as
 * FacebookShareLoginCmd.
 */
using System;
using System.Collections.Generic;
using Assets.Core.Dependencies.Logging;
using Assets.Core.Model.Network.GameServer;
using Facebook.Unity;

namespace Assets.Core.Model.Common.SocialInteraction.Facebook.Commands
{
    public class FacebookLoginCmd : WrapperCmd<string>
    {
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        private readonly bool _publishPermission;
        private readonly IEnumerable<string> _permission;

        public FacebookLoginCmd(IEnumerable<string> permission, bool publishPermissions)
            : base("FacebookLoginCmd")
        {
            _publishPermission = publishPermissions;
            _permission = permission;
        }

        public override void Execute()
        {
            Notifier.OnStarting();
            // Unlike FacebookWrapperCmd subclasses, this command does not wait for initialization;
            // it fails right away.
            if (!FB.IsInitialized)
            {
                Notifier.OnError();
                Notifier.OnFinished();
                return;
            }

            Notifier.OnRequestStart();
            try
            {
                Log.InfoFormat("Call login with scope: [{0}]", _permission);

                // The flag chooses between the publish and read login calls; the same permission
                // list and callback are used for both.
                if (_publishPermission)
                {
                    FB.LogInWithPublishPermissions(_permission, LogInCallback);
                }
                else
                {
                    FB.LogInWithReadPermissions(_permission, LogInCallback);
                }
            }
            catch (Exception ex)
            {
                Log.Error("Failed to login", ex);
                // Only a synchronous exception is reported here; SDK-reported failures arrive
                // through LogInCallback.
                ResultDto = ex.Message;
                Notifier.OnError();
                Notifier.OnFinished();
            }
        }

        /// <summary>
        /// An SDK error and a logged-out state both count as failure. A cancel counts as failure
        /// for the notifier, but it is kept apart from other failures so that it does not reset the
        /// login state.
        /// </summary>
        private void LogInCallback(ILoginResult result)
        {
            var success = false;
            var canceled = false;
            if (result.Error != null)
            {
                Log.WarnFormat("Login failed: [Error={0}]", result.Error);
            }
            else
            {
                if (!FB.IsLoggedIn)
                {
                    Log.Info("Isn't logged in");
                }
                else
                {
                    if (result.Cancelled)
                    {
                        canceled = true;
                        Log.Info("Login canceled by user");
                    }
                    else
                    {
                        Log.InfoFormat("Login success: [UserId={0}]", AccessToken.CurrentAccessToken.UserId);
                        success = true;
                    }
                }
            }

            // Overwritten on every callback, so it is null after a success that had no error.
            ResultDto = result.Error;
            // A cancel leaves the shared login state untouched; other failures set it to false.
            if (!canceled)
            {
                AppModel.Social.Facebook.SetLoginState(success);
            }
            if (success)
            {
                Notifier.OnOk();
            }
            else
            {
                Notifier.OnError();
            }
            Notifier.OnFinished();
        }
    }
}
