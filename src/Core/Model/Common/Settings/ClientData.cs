/*
 * Stored client state: saved accounts, recent logins and a client id, serialized under short JSON
 * names. The constructor starts the login list empty; Accounts stays null.
 */
using System.Collections.Generic;
using Assets.Core.Model.Gameplay.Login;
using Json;

namespace Assets.Core.Model.Common.Settings
{
	public class ClientData
	{
		[JsonAttribute("a")]
		public List<AuthServerUserCredentials> Accounts;

		[JsonAttribute("l")]
		public List<DeviceUser> LastSuccessfulLogins;

		[JsonAttribute("g")]
		public string ClientGuid;

		public ClientData()
		{
			LastSuccessfulLogins = new List<DeviceUser>();
		}
	}
}
