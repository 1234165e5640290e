/*
 * Fills one building-shop list entry for a single building type. Set copies display data from the
 * type and records the slot id and the robot ref, then checks the user's purchase requirements for
 * an achievement quest that is still open. OnOpenCallback passes the Type, slot and ref saved by
 * Set to the building info form, so Set must run before the entry can be opened. Statue progress
 * is computed only for decor or robot slot kinds, and it takes its own user read through AppModel.
 */
using System;
using System.Linq;
using Assets.Core.Model;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Common.SceneObjects;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Core.Model.Gameplay.Quests.Data;
using Assets.Core.Model.Gameplay.Users;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Forms.BuildingInfo;
using Assets.Mobile.ViewModel.Base.Forms.Questinfo;
using Assets.Mobile.ViewModel.Base.Helpers;
using Assets.Core.ViewModel.Common.Navigation;

namespace Assets.Mobile.ViewModel.Base.Forms.BuildingShop
{
	public class BuildingShopItemContext : SimpleContext, ISettableContext2<BuildingShopItemContext.Data>
	{
		public SceneObjectType Type { get; private set; }

		/// <summary>
		/// Kept only so OnOpenCallback can pass them to the building info form.
		/// </summary>
		private int? _slotId;
		private UserRef<SceneObject> _currentSotRef;

		public readonly BoolProperty IsLocked = new BoolProperty();
		public readonly BoolProperty First = new BoolProperty();
		public readonly BoolProperty IsRecommended = new BoolProperty();
		public readonly BoolProperty AchievementProgressVisibility = new BoolProperty();
		
		public readonly BoolProperty Animation = new BoolProperty();
		public readonly IntProperty DefenseValue = new IntProperty();
		public readonly IntProperty BuildingTypeId = new IntProperty();
		public readonly IntProperty Level = new IntProperty();
		
		public readonly StringProperty Name = new StringProperty();
		public readonly StringProperty Description = new StringProperty();
		public readonly StatueAchievementProgressContext StatueProgress = new StatueAchievementProgressContext();
		
		public readonly IntProperty BuildingsLimit = new IntProperty();
		public readonly IntProperty BuildingsCount = new IntProperty();

		public void Set(UserReadGuard user, Data data)
		{
			// A null type returns before anything is assigned, so every property and the saved
			// Type keep their earlier values.
			if (data.Type == null)
				return;

			Type = data.Type;

			Name.Set(data.Type.Name);
			Description.Set(data.Type.Description);
			BuildingTypeId.Set(data.Type.Id);
			Level.Set(BuildingFormatHelper.GetBuildingPreviewLevel(data.Type, 0));
			// The defence shown is the bonus of level 1 of the building; a missing bonus shows as
			// 0.
			DefenseValue.Set(data.Type.BuildingInfo.GetLevelInfo(1).DefenceBonusPoints ?? 0);

			_slotId = data.SlotId;
			_currentSotRef = data.CurrentRobotRef;

			IsLocked.Set(data.IsLocked);
			IsRecommended.Set(QuestsUtils.CheckTargetBuilding(data.Type.Id));
			// Only the entry at index 0 is flagged as first.
			First.Set(data.Index == 0);


			Animation.Set(AppModel.Settings.AnimationEnabled == SettingState.Enabled);

			// For other slot kinds AchievementProgressVisibility is not touched here and keeps its
			// previous value.
			if (data.Type.BuildingInfo.SlotKind.HasValue
					&& (data.Type.BuildingInfo.SlotKind.Value == SlotKindId.Decor || data.Type.BuildingInfo.SlotKind.Value == SlotKindId.Robots))
				SetStatueProgress();
			
			BuildingsLimit.Set(Type.SaleableInfo.Limit);
			BuildingsCount.Set(user.Sector.GetBuildingsCount(Type.Id, 0));
		}

		public void OnOpenCallback()
		{
			AppViewModel.Forms.Open(FormType.BuildingInfoForm, new BuildingInfoContext.State(Type, _slotId, _currentSotRef));
		}
		
		private void SetStatueProgress()
		{
			var enabled = false;
			using (var user = AppModel.ReadUserOrUseCurrent())
			{
				// The user is read again through AppModel instead of the guard given to Set, and
				// that read is disposed when the using block ends.
				var missingObjects = user.Buying.GetBuyingObject(Type).Buyable.MissingObjects;
		
				if (missingObjects != null)
				{
					// Only the first achievement requirement is considered; other requirement
					// kinds are ignored.
					RequiredObject objProto = missingObjects.FirstOrDefault(o => o.RequiredType == RequiredType.Achievement);
					
					if (objProto != null && user.Quests.GetStateByPrototype(objProto.TypeId) != null)
					{
						QuestState state = user.Quests.GetStateByPrototype(objProto.TypeId);

						// A completed quest leaves enabled false, so the progress bar is hidden
						// once the achievement is done.
						if (state != null && state.StateId != QuestStateId.Completed)
						{
							StatueProgress.Set(user, state);
							enabled = true;
						}
					}
				}
			}
			
			AchievementProgressVisibility.Set(enabled);
		}

		/// <summary>
		/// Input for Set; Index is the entry's position in the list, and SlotId and CurrentRobotRef
		/// are forwarded unchanged to the info form.
		/// </summary>
		public struct Data
		{
			public SceneObjectType Type;
			public int? SlotId;
			public bool IsLocked;
			public UserRef<SceneObject> CurrentRobotRef;
			public int Index;
		}
	}
}
