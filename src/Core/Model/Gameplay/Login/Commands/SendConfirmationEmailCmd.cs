/*
 * Auth-server command "SendConfirmationEmailExt", with no input and no output payload.
 */
using Assets.Core.Model.Network.GameServer;

namespace Assets.Core.Model.Gameplay.Login.Commands
{
	public class SendConfirmationEmailCmd : BaseAuthExtCmd<Void, Void>
	{
		public SendConfirmationEmailCmd() : base("SendConfirmationEmailExt", true) {}
	}
}
