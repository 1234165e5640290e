/*
 * Military gems form: it installs the military crafting control, opens a popup when the gem lab
 * level is too low, and computes the gem lab's locked state and text.
 */
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Common.SceneObjects;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Forms.Gems;

namespace Assets.Mobile.ViewModel.Military.Forms.Gems
{
	public class MilitaryGemsFormContext : GemsFormContext
	{
		public readonly BoolProperty GemLabLocked = new BoolProperty();
		public readonly StringProperty GemLabLockedInfo = new StringProperty();

		protected override void SetGemsCraftingControll()
		{
			GemsCraftingControl.SetValue(new MilitaryGemsCraftingControlContext());
		}

		protected override void ShowLowGemLabLevelWarning(long gemId)
		{
			AppViewModel.Popups.Open(PopupType.CraftLockedGemPopup, new Assets.Mobile.ViewModel.Base.Popups.CraftLockedGemPopupContext.State { GemId = gemId });
		}

		protected override void SetBuildingInfo(UserRef<SceneObject> userRef, string title, int slotId)
		{
			BuildingInfo.Set(userRef, title, slotId);
		}

		protected override void SetLockedInfo(SceneObject so)
		{
			SceneObjectType sceneObject = StaticData.GetObjectType(BuildingTypeId.BuildingIdGemsLab);
			bool isLocked = so.Buyable.IsLocked;
			// A lab already at its last level is never shown as locked, even if Buyable reports
			// locked.
			bool isMaxLevel = so.Level == sceneObject.SaleableInfo.LevelsCount;
			GemLabLocked.Set(isLocked && !isMaxLevel);
			if (GemLabLocked)
			{
				// The requirement comes from the lab's next level.
				int? requiredUserLevel = sceneObject.SaleableInfo.GetLevelInfo(so.NextLevel).RequiredUserLevel;
				// When no user level is required, GemLabLockedInfo is left unchanged.
				if (requiredUserLevel.HasValue)
				{
					GemLabLockedInfo.SetLocalizedValue("forms-gems-gemLabLocked", requiredUserLevel);
				}
			}
		}
	}
}
