using System.Linq;
using Assets.Core.Model.Common.Settings;
using Assets.Core.Model.Gameplay.Misc;
using Assets.Core.Model.Network.GameServer;

namespace Assets.Core.Model.Common.SocialInteraction.Facebook.Commands
{
    /// <summary>
    /// Sends the social IDs of the loaded Facebook friends to the game server.
    /// </summary>
    public class SendFacebookFriendsCmd : WrapperCmd<string>
    {

        public SendFacebookFriendsCmd() : base("SendFacebookFriendsCmd") {}


        public override void Execute()
        {
            Notifier.OnStarting();

            // Requires an active app and a loaded friend list.
            if (!AppModel.IsActive)
            {
                Notifier.OnError();
                Notifier.OnFinished();
                return;
            }

            if (AppModel.Social.Facebook.Friends == null)
            {
                Notifier.OnError();
                Notifier.OnFinished();
                return;
            }

            // Friends without a SocialId are skipped. If none remain, the command ends as an error
            // and nothing is sent.
            var socialIds = AppModel.Social.Facebook.Friends
                .Where(f => f.SocialId != null)
                .Select(f => f.SocialId)
                .ToList();


            if (socialIds.Count == 0)
            {
                Notifier.OnError();
                Notifier.OnFinished();
                return;
            }

            Notifier.OnRequestStart();
            
            new SetFriendUserIdsCmd(socialIds)
                .IfOk(Notifier.OnOk)
                .IfError(Notifier.OnError)
                .IfFinished(Notifier.OnFinished)
                .Execute();
        }
    }
}
