/*
 * Requests the Viber "get_contacts" method with an access token and maps the reply's
 * AppAddressBook object into Output.Contacts. OnOk is empty, so callers read the contacts from the
 * command's response.
 */
using System.Collections.Generic;
using Assets.Core.Model.Gameplay.Login.Commands;
using Assets.Core.Model.Network.ViberServer;
using Json;

namespace Assets.Core.Model.Common.SocialInteraction.Viber.Commands
{
	public class GetViberContactsCmd : ViberCmd<GetViberContactsCmd.Input, GetViberContactsCmd.Output>
	{
		public GetViberContactsCmd(string token)
		{
			Init("get_contacts", new Input
			{
				Token = token
			});
		}

		protected override void OnOk(Output result)
		{
		}

		public class Input
		{
			[JsonAttribute("token")]
			public string Token;
		}

		/// <summary>
		/// Keys are contact ids and values hold the name, photo and Has flag for each contact.
		/// </summary>
		public class Output : ViberDto
		{
			[JsonAttribute("AppAddressBook")]
			public Dictionary<string, ViberContactData> Contacts;
		}
	}
}
