using System;
using System.Collections.Generic;
using System.Reflection;
using Assets.Core.Dependencies.Logging;
using Assets.Core.Model.Network.GameServer;
using Facebook.Unity;

namespace Assets.Core.Model.Common.SocialInteraction.Facebook.Commands
{
    /// <summary>
    /// Requests the logged-in user's profile from the Graph API and stores it via UpdateAccount.
    /// </summary>
    public class LoadFacebookAccountInfoCmd : WrapperCmd<string>
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public LoadFacebookAccountInfoCmd() : base("UpdateFacebookAccountCmd") { }

        public override void Execute()
        {
            Notifier.OnStarting();

            // Requires a logged-in session; otherwise it ends as an error without sending a
            // request.
            if (!FB.IsLoggedIn)
            {
                Notifier.OnError();
                Notifier.OnFinished();
                return;
            }

            Notifier.OnRequestStart();

            Log.Info("Call LoadUserInfo");
            try
            {
                // The fields list below decides which profile fields come back. UpdateAccount
                // receives only those fields.
                FB.API("/me", HttpMethod.GET, results =>
                {
                    new ProcessFacebookApiResponseCmd<FacebookAccountInfo>(results, "LoadAccountInfo")
                        .IfOk(cmd =>
                        {
                            // ProcessFacebookApiResponseCmd reports OK with a null result when the
                            // body is empty or fails to parse, so this case is turned into an
                            // error here.
                            if (cmd.ResultDto == null)
                            {
                                Notifier.OnError();
                                Notifier.OnFinished();
                                return;
                            }

                            AppModel.Social.Facebook.UpdateAccount(cmd.ResultDto);
                            Notifier.OnOk();
                            Notifier.OnFinished();
                        })
                        .IfError(cmd =>
                        {
                            Notifier.OnError();
                            Notifier.OnFinished();
                        })
                        .Execute();
                }, new Dictionary<string, string>
                {
                    {"fields", "id,name,email,first_name,last_name,locale,link,timezone,gender,apprequests,permissions,picture.type(large)"}
                });
            }
            catch (Exception e)
            {
                Log.Error("Failed to load FB account info", e);
                ResultDto = e.ToString();
                Notifier.OnError();
                Notifier.OnFinished();
            }
        }
    }
}
