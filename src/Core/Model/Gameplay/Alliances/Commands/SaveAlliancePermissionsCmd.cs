/*
 * Saves the permission map by rank, and on success writes the same dictionary into the user's
 * alliance permissions.
 */
using System.Collections.Generic;
using Json;
using Assets.Core.Model.Network.GameServer;

namespace Assets.Core.Model.Gameplay.Alliances.Commands
{
	public class SaveAlliancePermissionsCmd : AllianceCmd<SaveAlliancePermissionsCmd.Input>
	{
		private readonly Input _input;
		
		public SaveAlliancePermissionsCmd(Dictionary<int, int> permissions)
		{
			// The Input is kept in a field so OnOkPartial applies exactly the map that was sent.
			Init("Alliance.SavePermissions", _input = new Input { PermissionByRank = permissions });
		}

		protected override void OnOkPartial()
		{
			using (UserEditGuard user = AppModel.EditUser())
				user.Alliance.Permissions.SetPermissions(_input.PermissionByRank);
		}
		
		public class Input
		{
			[JsonAttribute("p")]
			public Dictionary<int, int> PermissionByRank;
		}
	}
}
