using System;
using System.Reflection;
using Assets.Core.Dependencies.Logging;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Common.Settings;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Quests.Completions;
using Assets.Core.Model.Network.GameServer;
using Assets.Core.Model.Network.GameServer.Dto;
using Facebook.Unity;

namespace Assets.Core.Model.Common.SocialInteraction.Facebook.Commands
{
    /// <summary>
    /// Opens the invite dialog. When at least one recipient was chosen, it records the invite time
    /// and completes the invitation quest.
    /// </summary>
    public class SendFacebookInvitesCmd : WrapperCmd
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly string[] _fbRecipients;

        /// <summary>
        /// A null recipient list passes no preset recipients to the dialog.
        /// </summary>
        public SendFacebookInvitesCmd(string[] fbRecipients = null) : base("SendFacebookInvitesCmd")
        {
            _fbRecipients = fbRecipients;
        }

        public override void Execute()
        {
            Notifier.OnStarting();

            if (!FB.IsLoggedIn)
            {
                Notifier.OnError();
                Notifier.OnFinished();
                return;
            }

            Log.InfoFormat("Call LoadFriends with [RecipientsCount={0}]", _fbRecipients == null ? 0 : _fbRecipients.Length);


            string requestType;
            // A missing request type becomes an empty string, which drops the suffix from
            // actionData below.
            if (!AppModel.Social.Facebook.RequestTypesData.TryGetValue((int) FacebookManager.RequestType.SendInvite, out requestType))
            {
                requestType = string.Empty;
            }


            long? socialId = null;
            // The social ID is read only while the app is active. Otherwise it stays null and the
            // command ends as an error.
            if (AppModel.IsActive)
            {
                using (UserReadGuard user = AppModel.ReadUserOrUseCurrent())
                    socialId = GameServerCredentials.TryGetSocialIdFromString(user.RawSocialData.SocialId);
            }

            if (socialId == null)
            {
                Log.Error("User social id == null"); 
                Notifier.OnError();
                Notifier.OnFinished();
                return;
            }


            // actionData has the form "i_<cluster>_<socialId>[_<requestType>]". For example,
            // cluster 3, social ID 12345 and type "x" give "i_3_12345_x"; with no type the result
            // is "i_3_12345".
            var actionData = string.Format("{0}{1}_{2}", "i_", AppModel.Settings.GameServer.Cluster.Id, socialId.Value);
            if (!string.IsNullOrEmpty(requestType))
            {
                actionData = actionData + "_" + requestType;
            }

            try
            {
                Notifier.OnRequestStart();

                FB.AppRequest(Localizer.Instance.Localize("common-facebook-inviteFriendsMessage"), _fbRecipients, null, null,
                    null, actionData, Localizer.Instance.Localize("common-facebook-inviteFriendsTitle"), delegate(IAppRequestResult result)
                    {
                        // On success, OK and finish are reported by ProcessFbInvitationResult.
                        new ProcessFacebookAppRequestResponseCmd(result, FacebookManager.RequestType.SendInvite.ToString())
                            .IfOk(cmd =>
                            {

                                ProcessFbInvitationResult(cmd.ResultDto);
                            })
                            .IfError(cmd =>
                            {
                                Notifier.OnError();
                                Notifier.OnFinished();
                            })
                            .Execute();
                    });
            }
            catch (Exception e)
            {
                Log.Error("Failed to show InviteFriends window", e);
                FaultDto =new FaultDto(e);
                Notifier.OnError();
                Notifier.OnFinished();
            }
        }


    /// <summary>
    /// A null or cancelled result still ends as OK. Only a non-empty recipient list counts as a
    /// sent invitation.
    /// </summary>
    public void ProcessFbInvitationResult(FacebookRequestResult result)
        {
            if ((result == null) || (result.IsCancelled))
            {
                Notifier.OnOk();
                Notifier.OnFinished();
                return;
            }



            if ((result.Recipients != null) && (result.Recipients.Count > 0))
            {
                // Stored as DateTime.ToBinary text, so reading it back needs long.Parse and then
                // DateTime.FromBinary.
                AppModel.Settings.Local.SetString("FacebookManager.FbLastInvitationDate", DateTime.Now.ToBinary().ToString());
                AppModel.Settings.Local.Save();

                using (UserReadGuard user = AppModel.ReadUser())
                {
                    QuestCompletionByClient.TryComplete(user, QuestCompletionByClientCode.SendFbInvitation);
                }
            }
            
            Notifier.OnOk();
            Notifier.OnFinished();
        }
    }
}
