/*
 * Asks the auth server for a link for the chosen action, with error popups allowed. The locale
 * comes from the game-server credentials, or from the device locale when there are no credentials.
 * Link stays null until OnOk stores the server's string.
 */
using Assets.Core.Model.Common.Settings;
using Json;

namespace Assets.Core.Model.Gameplay.Login.Commands
{
    public class GetActionLinkCmd : BaseAuthExtCmd<GetActionLinkCmd.Input, string>
    {
        public enum LinkAction
        {
            ChangePassword = 1,
            ChangeEmail = 2,
            ForgotPassword = 3,
            InviteUser = 4,
            RedirectToForum = 5
        }

        public class Input
        {
            [JsonAttribute("a")]
            public LinkAction Action;

            [JsonAttribute("c")]
            public string Locale;
        }

        public string Link { get; private set; }

        public GetActionLinkCmd(LinkAction action)
            : base("GetActionLinkExt", true)
        {
            var credentials = AppModel.Settings.GameServer.Credentials;
            var locale = credentials == null
                ? AppModel.Settings.Device.DeviceLocale
                : credentials.Locale;

            Init(new Input
            {
                Action = action,
                Locale = locale
            });
        }

        protected override void OnOk(Input input, string output)
        {
            Link = output;
        }
    }
}
