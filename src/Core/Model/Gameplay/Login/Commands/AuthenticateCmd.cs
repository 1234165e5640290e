/*
 * Sends the "AuthenticateExtended" request with explicit login data, client data and device data,
 * with the error popup turned off. On success it stores the returned list of sent invitations,
 * marks the user as authenticated and records a successful login. A reply that carries a hint
 * instead changes no state. Also exposes the regexes used to validate e-mail and password input.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Assets.Core.Model.Common.Settings;
using Assets.Core.Model.Common.SocialInteraction.Viber;
using Assets.Core.Model.Gameplay.Invitation;
using Assets.Core.Model.Gameplay.Logging;
using Assets.Core.Model.Gameplay.Users.Data;
using Json;

namespace Assets.Core.Model.Gameplay.Login.Commands
{
    public class AuthenticateCmd : BaseAuthExtCmd<AuthenticateCmd.Input, AuthenticateCmd.Output>
    {
        public class Input
        {
            [JsonAttribute("ld")]
            public ExplicitLoginData ExplicitLoginData;

            [JsonAttribute("d")]
            public ClientData ClientData;

            [JsonAttribute("dd")]
            public DeviceData DeviceData;
        }

        public static readonly Regex EmailRegex = new Regex(@"^(.+\@.+\..+)?$", RegexOptions.IgnoreCase);
        /// <summary>
        /// Matches either an empty string or 6 to 40 characters from '!' to '~' (printable ASCII
        /// without spaces) that include no ", ', &lt; or &gt;.
        /// </summary>
        public static readonly Regex PasswordRegex = new Regex(@"^((?!.*[""'<>])[!-~]{6,40})?$", RegexOptions.IgnoreCase);

        /// <summary>
        /// OnOk acts only when Success is set and Hint is absent.
        /// </summary>
        public class Output
        {
            [JsonAttribute("s")]
            public AuthenticateExtResultSuccessDto Success;

            [JsonAttribute("h")]
            public AuthenticateExtResultHintDto Hint;
        }

        public class AuthenticateExtResultSuccessDto
        {
            [JsonAttribute("sd")]
            public UserSocialData SocialData;

            [JsonAttribute("a")]
            public string GameAuthKey;

            [JsonAttribute("s")]
            public string GameAuthSeed;

            [JsonAttribute("i")]
            public InviterData Inviter;

            [JsonAttribute("ud")]
            public MobileUserDetails Details;

            [JsonAttribute("sc")]
            public bool UseSecureConnection;

            [JsonAttribute("lcn")]
            public NetworkConnectionDto NetworkConnectionDto;
        }

        public class InviterData
        {
            [JsonAttribute("i")]
            public long InviterSocialId;

            [JsonAttribute("s")]
            public SocialInvitationNetworkId SocialInvitationNetworkId;
        }

        public class MobileUserDetails
        {
            [JsonAttribute("v")]
            public List<ViberSentInvitaionData> SentViberIntivations;
        }

        public class AuthenticateExtResultHintDto
        {
            [JsonAttribute("e")]
            public string Email;
        }

        public AuthenticateCmd(ExplicitLoginData explicitLogin) : base("AuthenticateExtended", false)
        {
            // Captured when the command is built, before the request is sent.
            IsTokenSetted = !string.IsNullOrEmpty(AppModel.Settings.Device.PushNotificationsToken);

            Init(new Input
                     {
                         ExplicitLoginData = explicitLogin,
                         ClientData = AppModel.Auth.ClientData,
                         DeviceData = AppModel.Settings.Device
                     });
        }

        public bool IsTokenSetted { get; private set; }

        /// <summary>
        /// When Details is null, the stored invitation list is left as it was, but authentication
        /// is still recorded.
        /// </summary>
        protected override void OnOk(Input input, Output output)
        {
            if (output.Hint != null || output.Success == null)
                return;

            if (output.Success.Details != null)
            {
                AppModel.Social.Viber.InvitationsData = output.Success.Details.SentViberIntivations;
            }

            AppModel.Auth.IsAuthenticated = true;
            AppModel.Auth.AddSuccessfulLogin();
        }
    }
}
