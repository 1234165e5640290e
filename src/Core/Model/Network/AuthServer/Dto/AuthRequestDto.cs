/*
 * JSON body sent to the auth server under one-letter keys. The common fields carry the app id,
 * client version, locale, device auth state, the credentials of logged-in users and earlier action
 * results; the generic subclass adds the command payload under "o".
 */
using System.Collections.Generic;
using Assets.Core.Model.Gameplay.Login;
using Json;

namespace Assets.Core.Model.Network.AuthServer.Dto
{
	public class AuthRequestDto
	{
		[JsonAttribute("a")]
		public int AppId;
		
		[JsonAttribute("c")]
		public string ClientVersion;
		
		[JsonAttribute("l")]
		public string DeviceLocale;

		[JsonAttribute("s")]
		public DeviceAuthState DeviceAuthState;

		[JsonAttribute("f")]
		public FacebookCredentials CurrentLoggedFbUser;
		
		[JsonAttribute("v")]
		public ViberCredentials CurrentLoggedViberUser;
		
		[JsonAttribute("r")]
		public List<DeviceAuthActionResult> ActionResults;
	}

	public class AuthRequestDto<T> : AuthRequestDto
	{
		[JsonAttribute("o")]
		public T Value;
	}
}
