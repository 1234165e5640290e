/*
 * Links the account to global ID credentials or creates a new global account, sending the e-mail
 * and the password passed through SignatureUtils.GetMd5Hash, with error popups allowed. On success
 * it stores the server's confirmation flag on the social user data and logs a completed
 * registration through the tracking manager.
 */
using Assets.Core.Model.Network.GameServer.Utils;
using Json;

namespace Assets.Core.Model.Gameplay.Login.Commands
{
    public class ConnectToGlobalIdCmd : BaseAuthExtCmd<ConnectToGlobalIdCmd.Input, ConnectToGlobalIdCmd.Output>
    {
        public class Input
        {
            [JsonAttribute("n")]
            public bool CreateNewAccount;

            [JsonAttribute("c")]
            public GlobalAuthCredentials GlobalCredentials;
        }

        public class Output
        {
            [JsonAttribute("c")]
            public bool Confirmed;
        }

        public ConnectToGlobalIdCmd(string email, string password, bool createNew)
            : base("ConnectToGlobalId", true)
        {
            Init(new Input
            {
                CreateNewAccount = createNew,
                GlobalCredentials = new GlobalAuthCredentials(email, SignatureUtils.GetMd5Hash(password)),
            });
        }

        protected override void OnOk(Input input, Output output)
        {
            AppModel.Settings.SocialUser.Data.IsApproved = output.Confirmed;
            AppModel.Social.Facebook.TrackingManager.LogCompleteRegistration("plid");
        }
    }
}
