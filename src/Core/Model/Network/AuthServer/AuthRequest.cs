/*
 * Builds POST requests to the configured auth URL and carries the server method name both as the
 * request tag and as a "server-method" header. The JSON body is produced either in the typed
 * constructor or by a subclass in OnSending, and is attached when the web request is built.
 */
using Assets.Core.Model.Network.GameServer.Utils;
using Assets.Core.Model.Network.HttpServer;
using Json;

namespace Assets.Core.Model.Network.AuthServer
{
	public class AuthRequest<TDto> : AuthRequest
	{
		public TDto Dto { get; protected set; }

		public AuthRequest (string method, TDto dto) : base(method)
		{
			Dto = dto;
			Json = JsonMain.ToJsonStr(dto);
		}
		
		protected AuthRequest (string method) : base(method)
		{
			
		}
	}

	public class AuthRequest : HttpRequest
	{
		private bool _built;

		public string ServerMethod { get; protected set; }
		public string Json { get; protected set; }

		public AuthRequest (string method)
		{
			Url = AppModel.Settings.AuthServer.AuthUrl;
			HttpMethod = "POST";

			Tag = method;
			ServerMethod = method;
		}

		protected virtual void OnSending ()
		{
			
		}

		protected sealed override void OnPreBuildWebRequest ()
		{
			// Later builds return here, so OnSending and the header and body setup run only once
			// per request.
			if (_built) {
				return;
			}
			
			OnSending();
			InitPost();
			_built = true;
		}

		private void InitPost()
		{
			var gameCredentials = AppModel.Settings.GameServer.Credentials;
			HttpHeaders.Add("client-ver", gameCredentials.ClientVersion);
			HttpHeaders.Add("server-method", ServerMethod);
			SetHttpBody(Json);
		}
	}
}
