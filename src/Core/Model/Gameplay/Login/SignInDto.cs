/*
 * Request body for sign-in, filled by SignInCmd with social identity, friends, invite source,
 * tracking parameters, timezone, known static data hashes, bundle name, client info and network
 * connection details.
 */
using Assets.Core.Model.Gameplay.Invitation;
using Assets.Core.Model.Gameplay.Logging;
using Assets.Core.Model.Gameplay.Users.Data;
using Json;
using System.Collections.Generic;

namespace Assets.Core.Model.Gameplay.Login
{
	public class SignInDto
	{
		[JsonAttribute("s")]
		public UserSocialData UserSocialData;
		[JsonAttribute("f")]
		public IEnumerable<string> FriendSocialIds;
		[JsonAttribute("i")]
		public string InvitedByUserSocialId;
		[JsonAttribute("cn")]
		public SocialInvitationNetworkId SocialInvitationNetworkId;
		[JsonAttribute("l")]
		public string UrlParams;
		[JsonAttribute("ref")]
		public string ReferrerUrlParams;
		[JsonAttribute("t")]
		public double ClientTimezoneOffset; // in minutes
		/// <summary>
		/// Hashes of static data the client already holds.
		/// </summary>
		[JsonAttribute("h")]
		public string[] KnownStaticDataHashes;
		[JsonAttribute("bn")]
		public string BundleName;
		[JsonAttribute("c")]
		public ClientInfo ClientInfo;
		[JsonAttribute("lnc")]
		public NetworkConnectionDto NetworkConnectionDto;
	}
}
