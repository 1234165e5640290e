/*
 * Adds the power of troops the user buys to the TroopsTrainedPowerPoints in the user's alliance
 * data. The mission wrapper then reads that total as TroopsTrained progress.
 */
using Assets.Core.Model.Gameplay.Alliances.Data;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Gameplay.Users;

namespace Assets.Core.Model.Gameplay.Alliances
{
	public class AllianceMissionWrapper : AllianceMissionWrapperReadOnly
	{
		#region C-tor

		public AllianceMissionWrapper(User user) 
			: base(user)
		{
		}

		#endregion C-tor

		#region Public Methods

		public void ProcessBuyTroops(int typeId, long count)
		{
			var data = this.UserGameData.AllianceData;
			// Skips users outside an alliance or with a rank at or above Invited (no member rank).
			if (data == null || !data.RankId.HasValue || data.RankId.Value >= AllianceMemberRankId.Invited)
				return;

			// Power comes from level-0 stats only: attack points for attacking troops and defense
			// points for defensive and recon troops. Any other kind adds 0. For example, 10 units
			// of a type with 5 defense points add 50.
			var info = StaticData.GetObjectType(typeId);
			double powerPoints = 0;

			switch (info.TroopsInfo.KindId)
			{
				case TroopsKindId.Attacking:
					powerPoints = info.TroopsInfo.LevelInfos[0].AttackPoints;
					break;
				case TroopsKindId.Defensive:
					powerPoints = info.TroopsInfo.LevelInfos[0].DefensePoints;
					break;
				case TroopsKindId.Recon:
					powerPoints = info.TroopsInfo.LevelInfos[0].DefensePoints;
					break;
			}
			data.TroopsTrainedPowerPoints += powerPoints * count;
		}

		#endregion Public Methods
	}
}
