/*
 * Links the current account to Facebook through the server call "ConnnectToFacebookEx". The
 * constructor builds the input, and it attaches reconnect data only when the known social id
 * string parses. When the server reply carries no Error, OnOk logs a completed registration and
 * copies the logged-in Facebook user id onto the stored social user. The incognito flag is also
 * stored, but only when reconnecting.
 */
using Assets.Core.Model.Common.Settings;
using Assets.Core.Model.Gameplay.Login.Commands;
using Assets.Core.Model.Network.GameServer;
using Json;
using UnityEngine;

namespace Assets.Core.Model.Common.SocialInteraction.Facebook.Commands
{
    public class ConnectFacebookCmd : BaseAuthExtCmd<ConnectFacebookCmd.Input, ConnectFacebookCmd.Output>
    {
        public ConnectFacebookCmd(string knownSocialId = null, bool incognitoMode = true)
            : base("ConnnectToFacebookEx", true)
        {
            // An unparsable or null id yields null here, which sends the request without reconnect
            // data.
            var knownSocialIdNullable = GameServerCredentials.TryGetSocialIdFromString(knownSocialId);
            Init(new Input()
            {
                IncognitoMode = incognitoMode,
                ReconnectData = knownSocialIdNullable == null ? null : new FbAccountReconnectDto() { KnownFbUserId = knownSocialIdNullable.Value }
            });
        }

        protected override void OnOk(Input input, Output output)
        {
            // A reply carrying an error object leaves all local state unchanged.
            if (output.Error != null)
                return;

            AppModel.Social.Facebook.TrackingManager.LogCompleteRegistration("fb");

            if (AppModel.Settings.SocialUser == null)
            {
                return;
            }

            // The Facebook id comes from the request DTO that the base command built, not from the
            // reply.
            AppModel.Settings.SocialUser.Data.FacebookId = Request.Dto.CurrentLoggedFbUser.UserId;

            // On a plain connect the stored incognito flag stays as it was; it is overwritten only
            // when reconnect data was sent.
            if (input.ReconnectData == null)
            {
                return;
            }

            AppModel.Settings.SocialUser.Data.IncognitoMode = input.IncognitoMode;
        }

        public class Input
        {
            [JsonAttribute("r")]
            public FbAccountReconnectDto ReconnectData;

            [JsonAttribute("p")]
            public bool IncognitoMode;
        }

        /// <summary>
        /// Error details from the server; Code is the numeric error and the other fields describe
        /// the account involved.
        /// </summary>
        public class ConnectFbAccountError
        {
            [JsonAttribute("i")]
            public long UserId;

            [JsonAttribute("e")]
            public bool BoundToGlobalId;

            [JsonAttribute("v")]
            public bool BoundToViber;

            //Current error code.
            [JsonAttribute("c")]
            public int Code;

        }

        public class FbAccountReconnectDto
        {
            [JsonAttribute("k")]
            public long KnownFbUserId;
        }

        public class Output
        {
            [JsonAttribute("e")]
            public ConnectFbAccountError Error;
        }
    }
}
