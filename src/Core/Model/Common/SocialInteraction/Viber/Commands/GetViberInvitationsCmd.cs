/*
 * Asks the auth server, via "GetViberInvitations", for the invitations tied to a Viber id, sending
 * the build's application id with it. OnOk is empty, so the resulting list stays in the response
 * for the caller to read.
 */
using System.Collections.Generic;
using Assets.Core.Dependencies.Build;
using Assets.Core.Model.Network.AuthServer;
using Json;

namespace Assets.Core.Model.Common.SocialInteraction.Viber.Commands
{
	public class GetViberInvitationsCmd : AuthCmd<GetViberInvitationsCmd.Input, GetViberInvitationsCmd.Output>
	{
		public GetViberInvitationsCmd(string viberId)
		{
			Init("GetViberInvitations", new Input
			{
				AppId = BuildSettings.ApplicationId,
				ViberId = viberId
			});
		}

		protected override void OnOk()
		{
		}

		public class Input
		{
			[JsonAttribute("a")]
			public int AppId;
			[JsonAttribute("v")]
			public string ViberId;
		}

		public class Output
		{
			[JsonAttribute("i")]
			public List<Invitation> Invitations;
		}

		/// <summary>
		/// Each entry names the inviter by game user id and by Viber id, plus the cluster the
		/// inviter belongs to and when the invitation was sent.
		/// </summary>
		public class Invitation
		{
			[JsonAttribute("i")]
			public long InviterUserId;
			[JsonAttribute("v")]
			public string InviterViberId;
			[JsonAttribute("c")]
			public int ClusterId;
			[JsonAttribute("t")]
			public long SentTime;
		}
	}
}
