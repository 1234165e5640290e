/*
 * Holds one alliance achievement's per-user state under short JSON keys and supports refreshing
 * and hashing it. Update copies ActiveLevel and LevelsInfo from another instance but leaves TypeId
 * untouched, and it shares the other instance's dictionary reference instead of copying it.
 * CalcHash folds the type, the active level and each level entry's alliance ids into one value
 * through a multiply-by-397 XOR chain.
 */
using System.Collections.Generic;
using Json;

namespace Assets.Core.Model.Gameplay.Achievements
{
	public class AllianceAchievementUserInfo : IUpdatable <AllianceAchievementUserInfo>
	{
		[Json("t")]
		public AllianceAchievementTypeId TypeId;
		[Json("l")]
		public int? ActiveLevel;
		[Json("i")]
		public Dictionary<int, AllianceAchievementUserLevelInfo> LevelsInfo;

		public void Update(UserEditGuard user, AllianceAchievementUserInfo other)
		{
			this.ActiveLevel = other.ActiveLevel;
			this.LevelsInfo = other.LevelsInfo;
		}

		public int CalcHash()
		{
			var hash = (int)this.TypeId;
			if (this.ActiveLevel.HasValue)
				hash = 397 * hash ^ this.ActiveLevel.Value;

			if (this.LevelsInfo != null)
			{
				// Dictionary keys are not mixed in, and the result follows the dictionary's
				// enumeration order. For example, TypeId 3 with ActiveLevel 2 gives (397*3)^2 =
				// 1191^2 = 1189 before any levels are folded in.
				foreach (var userLevelInfo in this.LevelsInfo)
				{
					var levelInfo = userLevelInfo.Value;
					hash = 397 * hash ^ (int)levelInfo.BonusState;
					hash = 397 * hash ^ (int)levelInfo.AppendAllianceId;
					if (levelInfo.CompletedAllianceId.HasValue)
						hash = 397 * hash ^ (int)levelInfo.CompletedAllianceId.Value;
					if (levelInfo.AppliedBonusAllianceId.HasValue)
						hash = 397 * hash ^ (int)levelInfo.AppliedBonusAllianceId.Value;
				}
			}

			return hash;
		}
	}
}
