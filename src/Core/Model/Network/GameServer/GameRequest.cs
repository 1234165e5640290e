using System;
using System.Text;
using Assets.Core.Model.Common.Settings;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Network.GameServer.Utils;
using Assets.Core.Model.Network.HttpServer;

namespace Assets.Core.Model.Network.GameServer
{
    /// <summary>
    /// The Dto is serialized once, here. Later changes to Dto do not reach Json.
    /// </summary>
    public class GameRequest<TDto> : GameRequest
    {
        public GameRequest(string method, TDto dto) : base(method)
        {
            Dto = dto;
            Json = global::Json.JsonMain.ToJsonStr(dto);
        }
        
        /// <summary>
        /// Leaves Dto and Json unset for a subclass to fill in.
        /// </summary>
        protected GameRequest(string method) : base(method)
        {
        }


        public TDto Dto { get; protected set; }
    }


    public class GameRequest : HttpRequest
    {
        public GameRequest(string method)
        {
            ServerSegmentSettings segments = AppModel.Settings.GameServer.Segments;
            if (segments != null)
                Url = segments.CurrentUrl;
            HttpMethod = "POST";
            Tag = method;
            ServerMethod = method;
        }


        public string ServerMethod { get; protected set; }

        public string Json { get; protected set; }

        public bool SignatureVerificationOnResponseDisabled { get; private set; }

        public string SignatureSeed { get; private set; }


        public GameRequest SetAddress(string address)
        {
            Url = ServerSegmentSettings.AddressToUrl(
                address, AppModel.Settings.GameServer.UseSecureConnection);
            return this;
        }

        public GameRequest SetSegment(int segmentId)
        {
            Url = ((AppModel.Settings.GameServer.Segments)[segmentId]);
            return this;
        }

        public GameRequest IgnoreResponseSignature()
        {
            SignatureVerificationOnResponseDisabled = true;
            return this;
        }


        protected virtual void OnSending()
        {
        }


        #region HTTP impl

        private bool _built;

        protected sealed override void OnPreBuildWebRequest()
        {
            AppModel.Debug.CommandProcess();
            // The request is built only once, so a repeated build adds no second set of headers
            // and no second query string.
            if (_built)
                return;
            OnSending();
            if (HttpMethod == "POST")
                InitPost();
            else
                InitGet();
            _built = true;
        }


        private void InitPost()
        {
            GameServerSettings gsSettings = AppModel.Settings.GameServer;
            GameServerCredentials gsCredentials = gsSettings.Credentials;

            HttpHeaders.Add("client-ver", gsCredentials.ClientVersion);
            HttpHeaders.Add("server-method", ServerMethod);
            HttpHeaders.Add("locale-name", gsCredentials.Locale);
            HttpHeaders.Add("client-type", GetClientType());

            // The signature seed is the server method, then the user id and auth key when present.
            // The session id and auth seed are sent but are not part of the seed. Example: method
            // "m", user "u", key "k" gives the seed "muk".
            StringBuilder sb = new StringBuilder(ServerMethod);
            if (!String.IsNullOrEmpty(gsCredentials.SessionId))
            {
                HttpHeaders.Add("signin-session", gsCredentials.SessionId);
            }
            if (!String.IsNullOrEmpty(gsCredentials.UserSocialId))
            {
                HttpHeaders.Add("signin-userId", gsCredentials.UserSocialId);
                sb.Append(gsCredentials.UserSocialId);
            }
            if (!String.IsNullOrEmpty(gsCredentials.AuthKey))
            {
                HttpHeaders.Add("signin-authKey", gsCredentials.AuthKey);
                sb.Append(gsCredentials.AuthKey);
            }
            if (!String.IsNullOrEmpty(gsCredentials.AuthSeed))
            {
                HttpHeaders.Add("signin-authSeed", gsCredentials.AuthSeed);
            }
            
            // Kept so that GameResponse can check the reply signature against the same seed.
            SignatureSeed = sb.ToString();

            HttpHeaders.Add("sign-code", SignatureUtils.GenerateRequestSignature(Json, SignatureSeed));
            SetHttpBody(Json);
        }


        private void InitGet()
        {
            GameServerSettings gsSettings = AppModel.Settings.GameServer;
            GameServerCredentials gsCredentials = gsSettings.Credentials;

            StringBuilder urlParams = new StringBuilder()
                .Append("ver=").Append(gsCredentials.ClientVersion)
                .Append("&method=").Append(ServerMethod)
                .Append("&locale=").Append(gsCredentials.Locale)
                .Append("&type=").Append(GetClientType());


            // The seed is built the same way as for POST. The GET form sends no session id.
            StringBuilder sb = new StringBuilder(ServerMethod);
            if (!String.IsNullOrEmpty(gsCredentials.UserSocialId))
            {
                urlParams.Append("&uid=").Append(gsCredentials.UserSocialId);
                sb.Append(gsCredentials.UserSocialId);
            }
            if (!String.IsNullOrEmpty(gsCredentials.AuthKey))
            {
                urlParams.Append("&auth=").Append(gsCredentials.AuthKey);
                sb.Append(gsCredentials.AuthKey);
            }
            if (!String.IsNullOrEmpty(gsCredentials.AuthSeed))
            {
                urlParams.Append("&seed=").Append(gsCredentials.AuthSeed);
            }

            SignatureSeed = sb.ToString();
            // The signature covers the raw JSON, while the data parameter carries the escaped
            // form.
            urlParams.Append("&sign=").Append(SignatureUtils.GenerateRequestSignature(Json, SignatureSeed));
            if (!String.IsNullOrEmpty(Json))
                urlParams.Append("&data=").Append(Uri.EscapeDataString(Json));
            
            // Url must not already contain a query string.
            Url += "?" + urlParams;
        }


        public static string GetClientType()
        {
            return ClientType.Mobile.ToString();
        }

        #endregion
    }
}
