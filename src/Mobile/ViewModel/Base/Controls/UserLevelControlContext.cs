/*
 * Shows the player's progress within the current level: a refresh reads the static table of level
 * thresholds together with the user's level and experience. It publishes a "gained/needed" text, a
 * 0–1 progress fraction and whether a level-up purchase is offered. It refreshes again whenever
 * the user's experience-changed event fires, and its handlers open the level-up purchase popup or
 * the levels info form.
 */
using Assets.Core.Model;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Popups;

namespace Assets.Mobile.ViewModel.Base.Controls
{
	public class UserLevelControlContext : RefreshableContext
	{
		public readonly BoolProperty IsLevelUpAvailable = new BoolProperty();
		public readonly FloatProperty LevelProgress = new FloatProperty();
		public readonly StringProperty Experience = new StringProperty();
		
		public UserLevelControlContext() { }

		protected override void Subscribe(UserReadGuard user)
		{
			Subscriber.Enable(user.Experience.OnChanged);
		}
		
		protected override void Refresh(UserReadGuard user)
		{
			var levels = StaticData.Current.UserLevelData.PointsForLevel;

			// PointsForLevel[n-1] is where level n starts and PointsForLevel[n] is where the next
			// level starts. For example, thresholds {0,100,250} at level 2 with 160 experience
			// give "60/150" and 0.4. A level equal to the table length is the top level, and any
			// other level leaves the text and progress unchanged.
			if (user.Experience.Level > 0 && user.Experience.Level < levels.Length)
			{
				var nextLevelExperience = levels[user.Experience.Level];
				var curLevelExperience = levels[user.Experience.Level - 1];

				var levelExperience = user.Experience.Experience - curLevelExperience;
				var nextLevelAvailablePoints = nextLevelExperience - curLevelExperience;

				Experience.SetFormat("{0}/{1}", levelExperience, nextLevelAvailablePoints);
				LevelProgress.Set((float)levelExperience / nextLevelAvailablePoints);
			}
			else if (user.Experience.Level == levels.Length)
			{
				Experience.SetLocalizedValue("forms-currentUserInfo-maxLevel");
				LevelProgress.Set(1);
			}

			IsLevelUpAvailable.Set(PurchaseLevelUpPopupContext.IsExperiencePurchasingAvailable(user));
		}

		public void OnBuyLevelUp()
		{
			AppViewModel.Popups.Open(PopupType.PurchaseLevelUpPopup, null);
		}

		public void OnOpenLevelsInfo()
		{
			AppViewModel.Forms.Open(FormType.PlayerLevelsInfoForm, null);
		}
	}
}
