/*
 * Static helpers over alliance achievement static data: one sums the alliance rating bonus over a
 * set of levels, the other finds the user's claimable bonus for one achievement type.
 */
using System.Linq;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Achievements;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Core.Model.Gameplay.Static;

namespace Assets.Mobile.ViewModel.Base.Forms.Embassy.EmbassyItems
{
	public static class AllianceAchievementHelper
	{
		/// <summary>
		/// levels[i] is the level for type i + 1, and 0 means not reached. Unknown or disabled
		/// types are skipped, and the summed coefficients are scaled by 100, so 0.02 and 0.03 give
		/// 5.
		/// </summary>
		public static double GetRatingBonus(int[] levels)
		{
			if (levels == null)
				return 0;
			var totalRatingBonus = 0.0;
			for (var i = 0; i < levels.Length; i++)
			{
				if (levels[i] == 0)
					continue;
				var type = i + 1;
				var achievementType = StaticData.Current.AllianceData.AchievementTypes.FirstOrDefault(a => (int)a.TypeId == type);
				if (achievementType == null || StaticData.Current.AllianceData.DisabledAchievementTypes != null && StaticData.Current.AllianceData.DisabledAchievementTypes.Contains((int)achievementType.TypeId))
					continue;
				totalRatingBonus += achievementType.GetLevelInfo(levels[i]).BonusInfo.BonusAllianceRatingK;
			}
			return totalRatingBonus * 100;
		}

		public static AlianceAchievementBonusInfo GetActiveBonus(UserReadGuard user, AllianceAchievementTypeId typeId)
		{
			// Returns null for an unknown type, and also when the user has no level data for it.
			var achievementType = StaticData.Current.AllianceData.GetAchievementType(typeId);
			if (achievementType == null)
				return null;
			var achievementUserInfo = user.Stats.AllianceAchievements.FirstOrDefault(a => a.TypeId == typeId);
			if (achievementUserInfo == null || achievementUserInfo.LevelsInfo == null || achievementUserInfo.LevelsInfo.Count == 0)
				return null;
			// Keeps the highest level whose bonus is Active and gives a user bonus; qualifying
			// levels 1 and 3 yield level 3's BonusInfo, and none yields null.
			int? level = null;
			foreach (var pair in achievementUserInfo.LevelsInfo)
			{
				var lvl = pair.Key;
				var levelInfo = pair.Value;
				if (levelInfo.BonusState != AllianceAchievementBonusState.Active)
					continue;
				var lInfo = achievementType.GetLevelInfo(lvl);
				if (!lInfo.BonusInfo.HasUserBonus())
					continue;
				if (level != null && lvl < level.Value)
					continue;
				level = lvl;
			}
			if (level == null)
				return null;
			return achievementType.GetLevelInfo(level.Value).BonusInfo;
		}
	}
}
