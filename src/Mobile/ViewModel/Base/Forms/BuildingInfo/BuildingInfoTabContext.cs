/*
 * Builds the view model for a building's info tab. Set stores the scene object, slot and optional
 * robot, then marks the context dirty and resubscribes. Subscribe listens to the object's
 * construction, level, type and purchase events and to sector building events, and sets up the
 * embedded upgrade or construct control. Refresh rebuilds every flag and child context from the
 * object's current state, type info and BuildingInfoHelper classifications. When the upgrade
 * control reports that construction started, the context switches to the new object, re-raises the
 * event and resubscribes. With auto-close on, a finished level change closes the form or reopens
 * it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Core.Model;
using Assets.Core.Model.Common.Collections;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Common.Settings;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Core.Model.Gameplay.Common.SceneObjects;
using Assets.Core.Model.Gameplay.Locations;
using Assets.Core.Model.Gameplay.Quests.Data;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Gameplay.Static.Data;
using Assets.Core.Model.Gameplay.Troops;
using Assets.Core.Model.Gameplay.Users;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Misc;
using Assets.Core.ViewModel.Common.Navigation;
using Assets.Mobile.ViewModel.Base.Controls;
using Assets.Mobile.ViewModel.Base.Controls.MainScene.Sector.Buildings;
using Assets.Mobile.ViewModel.Base.Forms.BuildingLevelsInfo;
using Assets.Mobile.ViewModel.Base.Forms.Settings;
using Assets.Mobile.ViewModel.Base.Forms.UnitInfo;
using Assets.Mobile.ViewModel.Base.Helpers;


namespace Assets.Mobile.ViewModel.Base.Forms.BuildingInfo
{
	public class BuildingInfoTabContext : RefreshableContext
	{
		private UserRef<SceneObject> _sceneObjectRef;
		private UserRef<SceneObject> _currentRobotRef;
		/// <summary>
		/// Slot passed both to the required-objects list and to the construct control.
		/// </summary>
		private int? _slotId;
		/// <summary>
		/// Raised by Set; while raised, Subscribe detaches the construction handler and
		/// SetUpgradeObject reconfigures UpgradeObject.
		/// </summary>
		private bool _isUpgradeObjectControlDirty;
		/// <summary>
		/// Makes the first Refresh after Set record the starting level for the auto-close check.
		/// </summary>
		private bool _firstRefresh = false;
		/// <summary>
		/// Recomputed on every Refresh before SetStateDependentInfo, which reads it through
		/// SetStatueProgress.
		/// </summary>
		private int? _missingAchievementId;
		/// <summary>
		/// Level seen on the first Refresh after Set; auto-close compares the current level against
		/// it.
		/// </summary>
		private int _lastFixedLevel;
		private readonly bool _autoClose;
		private string _formTitle;
		
		public readonly BoolProperty DefenceButtonsVisibility = new BoolProperty();
		public readonly BoolProperty ConstructionInfoVisibility = new BoolProperty();
		public readonly BoolProperty BattleParametersVisibility = new BoolProperty();
		public readonly BoolProperty AchievementProgressVisibility = new BoolProperty();
		public readonly BoolProperty ShowServerInfo = new BoolProperty();
		public readonly BoolProperty IsCanShowInformation = new BoolProperty();
		public readonly BoolProperty ShowConstructionInfoControl = new BoolProperty();
		public readonly BoolProperty ShowInstantConstructionInfoControl = new BoolProperty();
		public readonly BoolProperty IsBroken = new BoolProperty();
		public readonly BoolProperty InProgress = new BoolProperty();
		public readonly BoolProperty IsMaximumLevel = new BoolProperty();
		public readonly BoolProperty ShowPreview = new BoolProperty();
		public readonly Property<SectorBuildingInfoContext.BuildingState> BuildingState = new Property<SectorBuildingInfoContext.BuildingState>();
		public readonly IntProperty ConstructionInfoTypeId = new IntProperty();
		public readonly BoolProperty IsLocked = new BoolProperty();
		public readonly IntProperty BuildingModeId = new IntProperty();
	

		public readonly ServerInfoContext ServerInfo = new ServerInfoContext();
		public readonly UpgradeObjectContext UpgradeObject = new UpgradeObjectContext();
		public readonly UnitParametersContext BattleParameters = new UnitParametersContext();
		public readonly RequiredObjectsContext RequiredObjects = new RequiredObjectsContext();
		public readonly BuildingSaleInfoContext SaleInfo = new BuildingSaleInfoContext();
		public readonly BuildingDescriptionContext Description = new BuildingDescriptionContext();
		public readonly DefenceBuildingControlsContext DefenseBuildingControlls = new DefenceBuildingControlsContext();
		public readonly BuildingCharacteristicsContext Characteristics = new BuildingCharacteristicsContext();
		public readonly StatueAchievementProgressContext StatueProgress = new StatueAchievementProgressContext();
		public readonly StringProperty ExtraBonus = new StringProperty();
		public readonly BoolProperty IsDecor = new BoolProperty();
		
		public BuildingInfoTabContext(bool autoClose = false)
		{
			_autoClose = autoClose;
		}
		
		public event Action<UserReadGuard, SceneObject> OnSceneObjectConstructionStarted;

		/// <summary>
		/// Clears any robot and resets the mode to Full, so a plain Set always shows the full
		/// variant.
		/// </summary>
		public void Set(UserRef<SceneObject> objectRef, string formTitle, int? slotId = null)
		{
			_sceneObjectRef = objectRef;
			_slotId = slotId;
			
			_isUpgradeObjectControlDirty = true;
			_currentRobotRef.Reset();
			_firstRefresh = true;
			_formTitle = formTitle;

			BuildingModeId.Set((int) Mode.Full);

			MarkAsDirtyAndResubscribe();
		}

		/// <summary>
		/// The inner Set resets the robot and mode, so both are applied after it; a null robot
		/// leaves the robot cleared.
		/// </summary>
		public void Set(UserRef<SceneObject> objectRef, string formTitle, int? slotId, UserRef<SceneObject> currentRobotRef,  Mode mode)
		{
			_formTitle = formTitle;
			Set(objectRef, formTitle, slotId);
			BuildingModeId.Set((int)mode);
			
			if (!currentRobotRef.IsNull)
				_currentRobotRef = currentRobotRef;
		}

		protected override void Subscribe(UserReadGuard user)
		{
			// Without an object there is nothing to listen to, and the upgrade control stays as it
			// was.
			if (_sceneObjectRef.IsNull)
				return;

			SceneObject sceneObject = _sceneObjectRef.Get(user);
			Subscriber.Enable(sceneObject.ConstructionInfo.Constructable.OnLevelChanged);
			Subscriber.Enable(sceneObject.ConstructionInfo.Constructable.OnConstructionStarted);
			Subscriber.Enable(sceneObject.ConstructionInfo.Constructable.OnTypeChanged);
			Subscriber.Enable<SceneObject>(user.Sector.OnBuildingFinished);
			Subscriber.Enable<SceneObject>(user.Sector.OnBuildingsRemoved);
			Subscriber.Enable(sceneObject.Buyable.OnChanged);
			Subscriber.Enable(sceneObject.ConstructionInfo.Constructable.OnConstructionFinished);



			// Removing the handler first stops repeated subscribes from stacking it, because
			// SetUpgradeObject may add it again.
			if (_isUpgradeObjectControlDirty)
				UpgradeObject.OnSceneObjectConstructionStarted -= UpgradeObject_OnSceneObjectChanged;

			SetUpgradeObject(sceneObject);
			ShowPreview.Set(true);
		}

		/// <summary>
		/// Rebinds to the newly constructed object and resubscribes, so events and the upgrade
		/// control follow the new object rather than the old one.
		/// </summary>
		private void UpgradeObject_OnSceneObjectChanged(UserReadGuard user, SceneObject so)
		{
			_sceneObjectRef.Set(user, so);
			SetUpgradeObject(so);

			OnSceneObjectConstructionStarted?.Invoke(user, so);
			MarkAsDirtyAndResubscribe();
		}
		
		protected override void Refresh(UserReadGuard user)
		{
			if (_sceneObjectRef.IsNull)
				return;

			SceneObject sceneObject = _sceneObjectRef.Get(user);

			// Only the first pass after Set records the baseline level.
			if (_firstRefresh)
			{
				_lastFixedLevel = sceneObject.Level;
				_firstRefresh = false;
			}

			// Example: the baseline level is 3, construction finishes and the level is now 4. A
			// type with its own form reopens it in place of this one; any other type closes the
			// form. The method returns without updating any properties.
			if (_autoClose && !sceneObject.InProgress && sceneObject.Level != _lastFixedLevel)
			{
				if (AppViewModel.Forms.HasCustomForm(sceneObject.TypeId))
				{
					AppViewModel.Forms.OpenBuilding(_sceneObjectRef);
					AppViewModel.Forms.RemovePrevious();
				}
				else
					AppViewModel.Forms.Close();

				return;
			}

			BuildingTypeInfo buildingInfo = sceneObject.Type.BuildingInfo;
			// A type with no building info leaves every property at its previous value.
			if (buildingInfo == null)
				return;

			IsDecor.Set(buildingInfo.IsDecor);
			// Must come before SetStateDependentInfo, whose statue progress logic uses it.
			_missingAchievementId = BuildingInfoHelper.GetMissingAchievementId(sceneObject);
			BuildingInfoHelper.BuildingStateType buildingStateType = BuildingInfoHelper.GetBuildingStateType(sceneObject);
			BuildingInfoHelper.BuildingFunctionType buildingFunctionType = BuildingInfoHelper.GetBuildingFunctionalType(sceneObject);
			BuildingLevelInfo levelInfo = buildingInfo.GetLevelInfo<BuildingLevelInfo>(BuildingInfoHelper.GetBuildingLevel(sceneObject));
			BuildingInfoHelper.BuildingConstructionInfoType buildingConstructionInfoType = BuildingInfoHelper.GetConstructionInfoType(sceneObject, buildingStateType, (Mode) BuildingModeId.Value);

			SetStateDependentInfo(user, sceneObject, buildingStateType);

			Characteristics.Set(user, _sceneObjectRef, buildingStateType);

			ConstructionInfoTypeId.Set((int) buildingConstructionInfoType);
			IsLocked.Set(sceneObject.Buyable.Status == BuyableStatus.LowUserLevel);

			DefenceButtonsVisibility.Set(BuildingInfoHelper.GetDefenceButtonsVisibility(sceneObject, buildingInfo, buildingStateType));

			Description.SetDescriptionInfo(user, sceneObject);
			ExtraBonus.Set(GetExtraBonusText(sceneObject));

			List<GameCluster> clusters = AppModel.Auth.GetClusters();
			// The server panel appears only for the logistics center and only when more than one
			// cluster exists.
			ShowServerInfo.Set(sceneObject.TypeId == BuildingTypeId.BuildingIdLogisticsCenter && clusters != null && clusters.Count > 1);
			if (ShowServerInfo.Value)
				ServerInfo.Set();

			bool instantConstructionEnabled = BuildingInfoHelper.IsInstantUpgradeAvailable(user, sceneObject);
			ShowInstantConstructionInfoControl.Set(instantConstructionEnabled);
			// The instant control and the normal construction control never show together; the
			// normal one also needs a construction info type other than None.
			ShowConstructionInfoControl.Set(!instantConstructionEnabled && buildingConstructionInfoType != BuildingInfoHelper.BuildingConstructionInfoType.None);

			IsBroken.Set(sceneObject.BuildingInfo.Broken);
			InProgress.Set(sceneObject.ConstructionInfo.IsInProgress);

			SectorBuildingInfoContext.BuildingState buildingState;

			// Broken takes precedence over Upgrading, so a broken building under construction
			// reports Broken.
			if (IsBroken.Value)
				buildingState = SectorBuildingInfoContext.BuildingState.Broken;
			else if (InProgress.Value)
				buildingState = SectorBuildingInfoContext.BuildingState.Upgrading;
			else
				buildingState = SectorBuildingInfoContext.BuildingState.Normal;

			BuildingState.Set(buildingState);

			ConstructionInfoVisibility.Set(!sceneObject.BuildingInfo.Broken);

			if (buildingFunctionType == BuildingInfoHelper.BuildingFunctionType.Defense)
				DefenseBuildingControlls.Set(user, sceneObject);

			// Battle parameters need a defence building, defence bonus points at this level and a
			// troop type.
			bool isBattleSet = buildingFunctionType == BuildingInfoHelper.BuildingFunctionType.Defense && levelInfo.DefenceBonusPoints.HasValue &&
								BuildingInfoHelper.GetTroopTypeId(sceneObject, buildingInfo) != null;

			BattleParametersVisibility.Set(isBattleSet);

			if (isBattleSet)
				SetDefenseBonusPoint(user, buildingInfo, sceneObject, levelInfo);

			// The more-information button needs a building with more than one level that is
			// functional or defensive, the feature setting on, and a type other than the command
			// center.
			IsCanShowInformation.Set(sceneObject.IsBuilding && sceneObject.MaxLevel > 1 &&
			                         (buildingInfo.IsFunctional || buildingInfo.IsDefensive) && AppModel.Settings.Features.ShowBuildingLevelDetails &&
			                         sceneObject.TypeId != BuildingTypeId.BuildingIdCommandCenter
									 );

			
			IsMaximumLevel.Set(sceneObject.Level == sceneObject.MaxLevel);
		}

		private string GetExtraBonusText(SceneObject sceneObject)
		{
			if (sceneObject == null)
				return string.Empty;
			
			// The search starts at the next level, so the current level's own bonus is not
			// announced.
			int extraBonusLevel = GetNextLevelWithExtraBonus(sceneObject, sceneObject.NextLevel);

			return extraBonusLevel != -1
				       ? Localizer.Instance.Localize("controls-buildingInfo-buildingBonus-extraBonus", extraBonusLevel)
				       : string.Empty;
		}

		/// <summary>
		/// Walks up one level at a time until a level has an extra bonus. It returns -1 past
		/// MaxLevel or for a negative level. Example: NextLevel 5, MaxLevel 7, bonus only at 7: it
		/// checks 5 and 6, then returns 7.
		/// </summary>
		private static int GetNextLevelWithExtraBonus(SceneObject sceneObject, int level)
		{
			if (sceneObject == null || sceneObject.MaxLevel < level || level < 0)
				return -1;

			if (BuildingBonus.HasExtraBonus(sceneObject.Type, level))
				return level;

			return GetNextLevelWithExtraBonus(sceneObject, ++level);
		}

		private void SetStateDependentInfo(UserReadGuard user, SceneObject sceneObject, BuildingInfoHelper.BuildingStateType buildingStateType)
		{
			// States not listed here leave the required-objects, sale and statue contexts
			// unchanged.
			switch (buildingStateType)
			{
				case BuildingInfoHelper.BuildingStateType.Locked:
				case BuildingInfoHelper.BuildingStateType.LockedByUserLevel:
					// Locked buildings show what they require instead of sale info.
					RequiredObjects.Set(user, sceneObject, _slotId);
					break;
				case BuildingInfoHelper.BuildingStateType.Unlocked:
				case BuildingInfoHelper.BuildingStateType.LockedRequireAchievement:
					SetStatueProgress(user, sceneObject, buildingStateType);
					SaleInfo.Set(user, sceneObject, _currentRobotRef);
					break;
				case BuildingInfoHelper.BuildingStateType.Build:
					SaleInfo.Set(user, sceneObject, _currentRobotRef);
					// Built buildings never show statue progress.
					AchievementProgressVisibility.Set(false);
					break;
			}
		}

		private void SetDefenseBonusPoint(UserReadGuard user, BuildingTypeInfo buildingInfo, SceneObject sceneObject, BuildingLevelInfo levelInfo)
		{
			// The caller has already checked the troop type, but it is checked again here before
			// the lookup.
			int? troopTypeId = BuildingInfoHelper.GetTroopTypeId(sceneObject, buildingInfo);
			if (troopTypeId == null)
				return;

			SceneObjectType troopType = StaticData.GetObjectType(troopTypeId.Value);
			// Uses the own-troops view with an empty location, fed with this building level's
			// info.
			BattleParameters.Set(user, troopType, 0, UnitInfoContext.UnitSource.Default, TroopsOwnerType.Own, levelInfo, new UserRef<Location>());
		}

		private void SetStatueProgress(UserReadGuard user, SceneObject sceneObject, BuildingInfoHelper.BuildingStateType buildingState)
		{
			// Hidden first, so every early return below leaves the progress bar hidden.
			AchievementProgressVisibility.Set(false);

			// Only decor buildings (statues) show achievement progress.
			if (!sceneObject.Type.BuildingInfo.IsDecor)
				return;

			if (buildingState == BuildingInfoHelper.BuildingStateType.LockedRequireAchievement && _missingAchievementId != null)
			{
				QuestState state = user.Quests.GetStateByPrototype(_missingAchievementId.Value);

				if (state == null)
					return;

				StatueProgress.Set(user, state);
				// Stays visible until the quest reaches Completed.
				AchievementProgressVisibility.Set(state.StateId != QuestStateId.Completed);
			}
			else
			{
				// Other states look for an achievement requirement and show the full target value,
				// not live progress.
				RequiredObject[] requiredObjects = sceneObject.SaleableInfo.RequiredObjects;
				if (requiredObjects.IsNullOrEmpty())
					return;

				// Only the first achievement requirement is used.
				RequiredObject requiredObject = requiredObjects.FirstOrDefault(obj => obj.RequiredType == RequiredType.Achievement);
				if (requiredObject == null)
					return;

				foreach (StatsQuestType statsQuestType in StaticData.Current.QuestData.StatsQuestTypes)
				{
					foreach (StatsQuestLevel statsQuestLevel in statsQuestType.Levels)
					{
						// A level matches when its prototype id plus 200000 equals the required
						// type id.
						if (statsQuestLevel.PrototypeId + 200000 != requiredObject.TypeId)
							continue;

						StatueProgress.SetFullProgress(statsQuestLevel.RequiredValue);
						AchievementProgressVisibility.Set(true);

						// Leaves only the inner loop; later quest types are still scanned and can
						// overwrite the value.
						break;
					}
				}
			}
		}

		/// <summary>
		/// A building that is neither built nor in progress gets the construct control; any other
		/// building gets the upgrade control. Both happen only while the dirty flag is raised.
		/// </summary>
		private void SetUpgradeObject(SceneObject so)
		{
			if (!so.IsBuilt && !so.InProgress)
			{
				if (!_isUpgradeObjectControlDirty)
					return;

				UpgradeObject.OnSceneObjectConstructionStarted += UpgradeObject_OnSceneObjectChanged;
				// The robot reference is handed on so construction can use the chosen robot.
				UpgradeObject.SetSceneObjectForContruct(so.Type, _slotId, _currentRobotRef);
			}
			else
			{
				if (_isUpgradeObjectControlDirty)
					UpgradeObject.SetSceneObjectForUpgrade(_sceneObjectRef);
			}
		}

		public void OnMoreInformationClick()
		{
			AppViewModel.Forms.Open(FormType.BuildingLevelsInfoForm,
								 new BuildingLevelsInfoContext.State(){SceneObjectRef = _sceneObjectRef, TitleText = _formTitle});
		}
		
		public void OnShowPreview()
		{
			// Toggles the preview; Subscribe turns it back on each time.
			ShowPreview.Set(!ShowPreview.Value);
		}

		/// <summary>
		/// Passed to BuildingInfoHelper to choose the construction info type; plain Set uses Full.
		/// </summary>
		public enum Mode
		{
			Shortened,
			Full,
		}
	}
}
