using System;
using System.Collections.Generic;
using System.Reflection;
using Assets.Core.Dependencies.Logging;
using Assets.Core.Model.Network.GameServer;
using Facebook.Unity;

namespace Assets.Core.Model.Common.SocialInteraction.Facebook.Commands
{
    /// <summary>
    /// Loads the user's friends, with id and name, into the friend list and Notes.
    /// </summary>
    public class RequestFacebookFriendsCmd : WrapperCmd
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public RequestFacebookFriendsCmd() : base("RequestFacebookFriendsCmd") { }

        public override void Execute()
        {
            Notifier.OnStarting();

            if (!FB.IsLoggedIn)
            {
                Notifier.OnError();
                Notifier.OnFinished();
                return;
            }
        
            Log.Info("Call LoadFriends");

            // Without the user_friends grant no request is made, so permissions must be loaded
            // before this runs.
            if ((AppModel.Social.Facebook.Permissions == null) || !AppModel.Social.Facebook.Permissions.HasPermission("user_friends"))
            {
                Log.Warn("Unable to load friends. No 'user_friends' permission.");
                Notifier.OnError();
                Notifier.OnFinished();
                return;
            }

            try
            {
                Notifier.OnRequestStart();

                // Sends a single request with limit=1000; no further pages are fetched.
                FB.API("/me/friends?limit=1000", HttpMethod.GET, results =>
                {
                    new ProcessFacebookApiResponseCmd<FacebookNotes>(results, "LoadFriends")
                        .IfFinished(cmd =>
                        {
                            // A failed or empty response leaves friends and Notes unchanged, yet
                            // the command still reports OK.
                            if (cmd.ResultDto != null)
                            {
                                AppModel.Social.Facebook.SetFriends(cmd.ResultDto.Data);
                                AppModel.Social.Facebook.Notes.Update(cmd.ResultDto.Data);
                            }

                            Notifier.OnOk();
                            Notifier.OnFinished();
                        })
                        .Execute();
                }, new Dictionary<string, string>
                {
                    {"fields", "id,name"}
                });
            }
            catch (Exception e)
            {
                // An exception here also ends as OK, not as an error.
                Log.Error("Failed to load friends", e);
                Notifier.OnOk();
                Notifier.OnFinished();
            }
        }
    }
}
