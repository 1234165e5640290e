/*
 * Backs one alliance achievement tile and the popup it opens. The user-aware Set copies a real
 * achievement and decides whether this user can claim its bonus. The data-only Set rebuilds the
 * achievement value from static data by type and level. Both fill _params, which OnCliCk hands to
 * the achievement popup; when _params is null, a message box is shown instead.
 */
using System.Linq;
using Assets.Core.Model;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Achievements;
using Assets.Core.Model.Gameplay.Alliances.Data;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Misc;
using Assets.Core.ViewModel.Common.Navigation;
using Assets.Mobile.ViewModel.Base.Popups;

namespace Assets.Mobile.ViewModel.Base.Forms.Embassy.EmbassyItems
{
	public class AchieveItemContext : SimpleContext, ISettableContext2<AchieveItemContext.Params>
	{
		public class Params
		{
			public long AllianceId;
			public AllianceAchievementTypeId AchievementType;	//Used with data=null
			public AllianceAchievement Achievement;
			public int Level;
		}

		/// <summary>
		/// Null after the data-only Set receives AllianceId 0, which turns a click into a message
		/// instead of the popup.
		/// </summary>
		private AllianceAchievementPopupContext.State _params;

		public readonly BoolProperty HasUserBonus = new BoolProperty();
		public readonly IntProperty Level = new IntProperty();
		public readonly IntProperty TypeId = new IntProperty();

		public void Set(UserReadGuard user, Params value)
		{
			this._params = new AllianceAchievementPopupContext.State { AllianceId = value.AllianceId, AchievementTypeId = value.Achievement.TypeId,
				Level = value.Achievement.Level, Value =  value.Achievement.Value};
			Level.Set(_params.Level);
			TypeId.Set((int)value.Achievement.TypeId);
			// Looks up the user's own stats for this achievement type; with no entry, no bonus can
			// be offered.
			var achievementUsers = user.Stats.AllianceAchievements.FirstOrDefault(a => a.TypeId == value.Achievement.TypeId);
			var userInClan = user.Alliance.HasAlliance && user.Alliance.Id == value.AllianceId;
			// Bonuses are offered only to members of this alliance who have stats for this
			// achievement type.
			if (achievementUsers == null || !userInClan)
			{
				_params.UserCanTakeBonus = false;
				HasUserBonus.Set(false);
			}
			else
			{
				// && binds tighter than ||, so the leader can always take the bonus and anyone
				// else only when not on trial.
				_params.UserCanTakeBonus = (user.Alliance.UserRankId != null && user.Alliance.UserRankId == AllianceMemberRankId.Leader || !user.Alliance.UserIsTrial);
				HasUserBonus.Set(_params.UserCanTakeBonus && achievementUsers.TypeId == value.Achievement.TypeId && AllianceAchievementHelper.GetActiveBonus(user, value.Achievement.TypeId) != null);
				// The popup receives this callback so applying the bonus clears the tile's marker.
				_params.ApplyBonusCallback = OnApplyBonus;
			}
		}
		public void Set(Params data)
		{
			// No user data is available on this path, so no bonus marker is ever shown.
			HasUserBonus.Set(false);
			Level.Set(data.Level);
			TypeId.Set((int)data.AchievementType);

			if (data.AllianceId == 0)
			{
				_params = null;
				return;
			}
			var achievementTypes = StaticData.Current.AllianceData.AchievementTypes;
			long value = 0;
			foreach (var item in achievementTypes)
			{
				if (item.TypeId != data.AchievementType)
					continue;
				
				// Level is 1-based: level 3 reads LevelInfos[2]. If no type matches, value stays
				// 0.
				value = item.LevelInfos[data.Level - 1].Value;
				break;
			}
			var achievement = new AllianceAchievement
			{
				TypeId = data.AchievementType,
				Level = data.Level,
				Value = value
			};
			_params = new AllianceAchievementPopupContext.State { AllianceId = data.AllianceId, AchievementTypeId = achievement.TypeId,
				Level = achievement.Level, Value = achievement.Value };
		}
		public void OnCliCk()
		{
			if (_params == null)
			{
				AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("popups-allianceAchievementItem-hasLeftFromThisAlliance"), DialogResult.Ok, false,
					null, null, null, false, ButtonColor.Red);
			}
			else
				AppViewModel.Popups.Open(PopupType.AllianceAchievementPopup, _params);
		}

		private void OnApplyBonus()
		{
			HasUserBonus.Set(false);
		}
	}
}
