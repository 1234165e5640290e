/*
 * Builds and sends the "SignIn2" request. The first constructor fills a SignInDto from settings
 * and arguments: social data, friends, invite source, bundle name, tracking ID, device info,
 * network connection and timezone. The second constructor reuses another command's request DTO and
 * sends it to a different address. The result itself is not processed here; the command only logs
 * the URL when starting and the fault on error.
 */
using Assets.Core.Dependencies.Helpers;
using Assets.Core.Dependencies.Logging;
using Assets.Core.Model.Gameplay.Logging;
using Assets.Core.Model.Network.GameServer;
using Assets.Core.Model.Network.GameServer.Dto;
using Json;
using System;
using System.Reflection;

namespace Assets.Core.Model.Gameplay.Login.Commands
{
	public class SignInCmd : GameCmd<SignInDto, SignInResultDto2>
	{
		private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		public SignInCmd(string socialInviterId, Invitation.SocialInvitationNetworkId socialInvitationNetworkId, string[] knownStaticDataHashes)
		{
			var dto = new SignInDto();

			dto.UserSocialData = AppModel.Settings.SocialUser.Data;
			dto.FriendSocialIds = AppModel.Settings.SocialUser.FriendIds;
			dto.KnownStaticDataHashes = knownStaticDataHashes;
			dto.InvitedByUserSocialId = socialInviterId;
			dto.SocialInvitationNetworkId = socialInvitationNetworkId;
			dto.BundleName = AppModel.Settings.AppBundleName;

			string googleAdvertisingIdString = null;
			var googleAdvertisingId = DeviceManager.RequestGoogleAdvertisingId();
			// Example: an ID "ab-12" gives UrlParams "AID=AB12", while ClientInfo gets "AB-12".
			// With no ID, both stay null and the log prints "null".
			if (!string.IsNullOrEmpty(googleAdvertisingId))
			{
				dto.UrlParams = "AID=" + googleAdvertisingId.Replace("-", null).ToUpper();
				googleAdvertisingIdString = googleAdvertisingId.ToUpper();
			}
			dto.ClientInfo = new ClientInfo(AppModel.Settings.Device, googleAdvertisingIdString);

			dto.NetworkConnectionDto = AppModel.Settings.SocialUser.NetworkConnectionDto;

			dto.ReferrerUrlParams = AppModel.Settings.InstallReferredUrl;
			// The current offset of local time from UTC in minutes, for example 180 for UTC+3.
			dto.ClientTimezoneOffset = TimeZone.CurrentTimeZone.GetUtcOffset(DateTime.Now).TotalMinutes;

			Log.InfoFormat("Tracking string {0}", dto.UrlParams ?? "null");

			Init("SignIn2", dto);
		}

		/// <summary>
		/// Repeats a sign-in with the earlier command's DTO against another server address.
		/// </summary>
		public SignInCmd(SignInCmd cmd, string address)
		{
			Init("SignIn2", cmd.Request.Dto)
				.SetAddress(address);
		}

		protected override bool OnStarting()
		{
			Log.InfoFormat("SignIn to {0}", Request.Url);
			return false;
		}
		
		protected override void OnOk(SignInResultDto2 result)
		{
		}

		protected override void OnError(FaultDto faultDto)
		{
			if (!ExplicitlyAborted) Log.WarnFormat("{0}: ERROR, FaultDto - {1}\n{2}/{3}", Request.Tag, Response.FaultDto.ToString(), GameServerConnectionStatus.ErrorsInRaw, 3);
		}
	}
}
