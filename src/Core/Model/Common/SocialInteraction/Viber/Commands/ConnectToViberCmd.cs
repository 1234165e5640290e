/*
 * Sends a "ConnectToViber" request through the auth extension command base and, when it succeeds,
 * records who invited the player. The constructor builds the input once and adds reconnect data
 * only when a known social id can be turned into a user id. OnOk passes the server's output to
 * TrySendInviter. TrySendInviter issues a SetUserInviterCmd only if the reply names an inviter,
 * background game commands are allowed, and the stored user has no inviter yet.
 */
using System.Reflection;
using Assets.Core.Dependencies.Logging;
using Assets.Core.Model.Common.Settings;
using Assets.Core.Model.Gameplay.Invitation;
using Assets.Core.Model.Gameplay.Invitation.Commands;
using Assets.Core.Model.Gameplay.Login;
using Assets.Core.Model.Gameplay.Login.Commands;
using Json;

namespace Assets.Core.Model.Common.SocialInteraction.Viber.Commands
{
	public class ConnectToViberCmd : BaseAuthExtCmd<ConnectToViberCmd.Input, ConnectToViberCmd.Output>
	{
		public ConnectToViberCmd(string knownSocialId = null, bool allowShowProfile = true)
			: base("ConnectToViber", true)
		{
			// A null result leaves ReconnectData null, so the request carries no reconnect
			// section.
			long? knownUserId = GameServerCredentials.TryGetSocialIdFromString(knownSocialId);
			Init(new Input
			{
				AllowShowProfile = allowShowProfile,
				ReconnectData = knownUserId == null ? null : new ViberAccountReconnectDto
				{
					KnownUserId = (long)knownUserId
				}
			});
		}

		protected override void OnOk(Input input, Output output)
		{
			TrySendInviter(output);
		}

		/// <summary>
		/// Each early return skips SetUserInviterCmd, so an inviter is sent at most once per
		/// successful connect and never replaces one already stored.
		/// </summary>
		private static void TrySendInviter(Output output)
		{
			if (output.InviterSocialId == null)
			{
				return;
			}

			// When background commands are blocked, nothing is stored here; the log says the
			// inviter will go out on the next sign-in instead.
			if (!AppModel.BackgroundGameCmdAllowed)
			{
				Log.Warn("Inviter will be sent on next SignIn, because background GameCmd not allowed");
				return;
			}

			// The user is read and disposed inside this block before the new command runs.
			using (var user = AppModel.ReadUser())
			{
				var userInviterSocialId = user.RawGameData.CommonData.InviterSocialId;
				if (userInviterSocialId != null)
				{
					return;
				}
			}

			// The cast cannot fail here because the null case returned above.
			var inviterId = AuthManager.CreateSocialId((long)output.InviterSocialId);
			new SetUserInviterCmd(inviterId, SocialInvitationNetworkId.Viber).Execute();
		}

		public class Input
		{
			[JsonAttribute("p")]
			public bool AllowShowProfile;
			[JsonAttribute("r")]
			public ViberAccountReconnectDto ReconnectData;
		}

		public class ViberAccountReconnectDto
		{
			[JsonAttribute("k")]
			public long KnownUserId;
		}

		public class Output
		{
			[JsonAttribute("i")]
			public long? InviterSocialId;
			[JsonAttribute("e")]
			public ConnectViberAccountError Error;
		}

		public class ConnectViberAccountError
		{
			[JsonAttribute("i")]
			public long UserId;
			[JsonAttribute("e")]
			public bool BoundToGlobalId;
			[JsonAttribute("f")]
			public bool BoundToFacebookId;
			[JsonAttribute("c")]
			public int Code;
		}

		private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
	}
}
