/*
 * Decides whether an alliance rank may perform an action. It uses the per-rank flag map in
 * alliance data, or the static defaults when that map is missing. The overload without a rank uses
 * the user's current alliance rank and denies the action when the user has none.
 */
using Assets.Core.Model.Gameplay.Alliances.Data;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Gameplay.Users.Data;

namespace Assets.Core.Model.Gameplay.Alliances
{
	public abstract class AlliancePermissionWrapperReadOnly : BaseAllianceWrapper
	{
		#region Fields

		protected AllianceGameData GameData;
		protected UserWrapper User;

		#endregion Fields

		#region C-tor

		protected AlliancePermissionWrapperReadOnly(UserWrapper userWrapper)
		{
			User = userWrapper;
		}

		protected override void Initialize(Alliance alliance)
		{
			base.Initialize(alliance);
			this.GameData = alliance.GameData.MustBeUpdatable();
		}

		protected override void Clear()
		{
			base.Clear();
			this.GameData = null;
		}
		#endregion C-tor

		#region Methods
		public bool HasPermission(AllianceMemberRankId rank, AlliancePermissionType actionType)
		{
			// Leader skips the lookup and is always allowed, whatever the map holds.
			if (rank == AllianceMemberRankId.Leader)
				return true;
			var permission = GameData.PermissionData == null || GameData.PermissionData.PermissionByRank == null
				? StaticData.Current.AllianceData.PermissionByRank
				: GameData.PermissionData.PermissionByRank;

			if (permission == null || !permission.ContainsKey((int)rank))
				return false;

			// Any shared bit grants permission. For example, stored flags 6 and an action of 4
			// give true, while an action of 1 gives false. A rank missing from the map is denied.
			var permissionType = (AlliancePermissionType)permission[(int)rank];
			return (permissionType & actionType) != AlliancePermissionType.None;
		}

		public bool HasPermission(AlliancePermissionType actionType)
		{
			if (this.User.Alliance.UserRankId == null)
				return false;
			return HasPermission(User.Alliance.UserRankId.Value, actionType);
		}

		#endregion Methods
	}
}
