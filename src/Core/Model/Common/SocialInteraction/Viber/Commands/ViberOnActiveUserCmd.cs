/*
 * Reports the current Viber user to the "on_active_user" method with the access token, account id
 * and numeric app id. OnOk does nothing with the reply.
 */
using System.Reflection;
using Assets.Core.Dependencies.Build;
using Assets.Core.Dependencies.Logging;
using Assets.Core.Model.Network.ViberServer;
using Json;

namespace Assets.Core.Model.Common.SocialInteraction.Viber.Commands
{
	public class ViberOnActiveUserCmd : ViberCmd<ViberOnActiveUserCmd.Input, ViberDto>
	{
		public ViberOnActiveUserCmd()
		{
			int appId;
			// The app id setting is a string but must be sent as an int, so "123" becomes 123. If
			// parsing fails, the error is logged and Init is skipped, leaving the command without
			// a method or input.
			if (!int.TryParse(BuildSettings.ViberAppId, out appId))
			{
				Log.ErrorFormat("ViberOnActiveUserCmd. Wrong App id: {0}, app id must be convertable to int.", BuildSettings.ViberAppId);
				return;
			}

			Init("on_active_user", new Input
			{
				Token = AppModel.Social.Viber.AcessToken,
				UserId = AppModel.Social.Viber.AccountInfo.Id,
				AppId = appId
			});
		}

		protected override void OnOk(ViberDto result)
		{
		}

		public class Input
		{
			[JsonAttribute("token")]
			public string Token;
			[JsonAttribute("user_id")]
			public string UserId;
			[JsonAttribute("app_id")]
			public int AppId;
		}

		#region Implementation
		private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
		#endregion
	}
}
