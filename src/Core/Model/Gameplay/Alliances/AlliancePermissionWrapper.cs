/*
 * Replaces the alliance's rank-to-permission map and creates PermissionData on first use. A null
 * map is ignored, so the current or static defaults stay in effect. The given dictionary is stored
 * by reference.
 */
using System.Collections.Generic;
using Assets.Core.Model.Gameplay.Alliances.Data;

namespace Assets.Core.Model.Gameplay.Alliances
{
	public class AlliancePermissionWrapper : AlliancePermissionWrapperReadOnly
	{
		#region C-tor

		public AlliancePermissionWrapper(UserWrapper userWrapper)
			: base(userWrapper)
		{
		}

		#endregion C-tor

		#region Methods

		public void SetPermissions(Dictionary<int, int> permissions)
		{
			if (permissions == null)
				return;
			if (GameData.PermissionData == null)
				GameData.PermissionData = new AlliancePermissionData();
			GameData.PermissionData.PermissionByRank = permissions;
		}

		#endregion Methods
	}
}
