/*
 * Builds the bunker form, with a building-info tab and a tab listing the user's troops in the
 * bunker. Initialize finds the bunker by its type id, wires the child contexts, and throws if the
 * sector has no bunker. SetInfo picks the open tab and rebuilds the troop filter from the kind
 * dropdown. A dropdown selection, a unit state change or a bunker level change marks the form
 * dirty, and Refresh then recomputes the lock message, the filter and the empty flags. Only the
 * current tab is kept enabled, and TabIndexOnChange swaps it. The two buttons open the troop
 * sending form, one to send troops to the bunker and one to return them.
 */
using Assets.Core.Dependencies.Utility;
using Assets.Core.Model;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Common.SceneObjects;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Core.Model.Gameplay.Effects;
using Assets.Core.Model.Gameplay.Troops;
using Assets.Core.Model.Gameplay.Units;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Navigation;

using Assets.Mobile.ViewModel.Base.Controls;
using Assets.Mobile.ViewModel.Base.Controls.DropDown;
using Assets.Mobile.ViewModel.Base.Forms.BuildingInfo;
using Assets.Mobile.ViewModel.Base.Forms.TroopsInfo.TroopsClassification;
using Assets.Mobile.ViewModel.Base.Forms.ShieldEffect;
using Assets.Mobile.ViewModel.Base.Helpers;
using Assets.Mobile.ViewModel.Base.Forms.TroopsSending;
using Assets.Mobile.ViewModel.Base.Helpers.TroopsHelpers;
using Assets.Mobile.ViewModel.Base.Forms.Questinfo;

namespace Assets.Mobile.ViewModel.Base.Forms.Bunker
{
	public class BunkerContext : FormContext<BunkerContext.State>
	{
		/// <summary>
		/// Used both to find the bunker in the sector and to check whether it is the current quest
		/// target.
		/// </summary>
		private const int BunkerTypeId = 150;

		public readonly BuildingInfoTabContext BuildingInfo = new BuildingInfoTabContext(false);
		public readonly TroopsInfoControlContext TroopsInfo = new TroopsInfoControlContext();
		public readonly DropDownContext KindIdDropDown = new DropDownContext();
		public readonly AutoHideContext AutoHide = new AutoHideContext();
		public readonly ShieldEffectContext ShieldEffect = new ShieldEffectContext();

		public readonly StringProperty LockedBunkerText = new StringProperty();
		public readonly BoolProperty IsBunkerEmpty = new BoolProperty();
		public readonly BoolProperty TroopsInSectorExistance = new BoolProperty();
		public readonly IntProperty TabIndex = new IntProperty();
		
		public enum Tab
		{
			BuildingInfo,
			TroopsInfo
		}
		
		public class State
		{
			public Tab TabToOpen;
		}

		private IContext _currentTab;
		private TroopsKindId _kindIdFilter;
		private UserRef<SceneObject> _buildingRef;

		protected override void Initialize(UserReadGuard user)
		{
			// The form cannot work without the bunker, so a missing building throws instead of
			// opening an empty form.
			var building = user.Sector.GetBuildingByType(BunkerTypeId);

			if(building == null)
				throw new System.NullReferenceException("Bunker sceneObject not found");

			// Kept so Subscribe and Refresh can get the building again under a later user read.
			_buildingRef = new UserRef<SceneObject>(user, building);
			
			TitleText.Set(building.Type.Name);
			// The dropdown starts at index 0, which SetInfo maps to all troop kinds.
			KindIdDropDown.Set(TroopsLocalizationHelper.TypeFilterStr, 0);
			BuildingInfo.Set(new UserRef<SceneObject>(user, building), TitleText, building.GraphicsInfo.SlotId);
			ShieldEffect.Set(EffectTypeId.UserFullProtection, false, true, true, "forms-blackMarket-items-shield-fullProtectionDescription");
			// This first filter is replaced when SetInfo runs at the end of Initialize.
			TroopsInfo.Set(new TroopsFilterHelper.Filter {CategoryFilter = TroopsFilterCategories.ThisUserInBunker});
			HelpText.Set("forms-bunker-helperText");
			LockedBunkerText.Set(GetLockedBunkerText(user, building));

			SetInfo(user);
		}

		protected override void OnEnabled()
		{
			// Attached on enable and removed on disable in matching pairs; a dropdown selection
			// marks the form dirty so Refresh applies the new kind filter.
			KindIdDropDown.OnItemSelected += MarkAsDirty;
			TabIndex.OnChange += TabIndexOnChange;
		}

		protected override void OnDisabled()
		{
			KindIdDropDown.OnItemSelected -= MarkAsDirty;
			TabIndex.OnChange -= TabIndexOnChange;
		}

		protected override void Subscribe(UserReadGuard user)
		{
			Subscriber.Enable<Unit>(user.Units.OnUnitStateChanged);
			
			// Unit state changes are watched even when no bunker ref is held; only the
			// level-change subscription needs the building.
			if (_buildingRef.IsNull)
				return;
			
			SceneObject building = _buildingRef.Get(user);
			Subscriber.Enable(building.ConstructionInfo.Constructable.OnLevelChanged);
		}

		protected override void Refresh(UserReadGuard user)
		{
			if(!_buildingRef.IsNull)
				LockedBunkerText.Set(GetLockedBunkerText(user, _buildingRef.Get(user)));
			
			CheckEmptyState();
			SetInfo(user);
			AutoHide.AllowToShowAutohide(true);
		}
		
		/// <summary>
		/// Only the selected tab is enabled or disabled together with the form's other children;
		/// the hidden tab stays disabled.
		/// </summary>
		protected override void EnableChildren()
		{
			if(_currentTab != null)
				_currentTab.Enable();

			base.EnableChildren();
		}
		
		protected override void DisableChildren()
		{
			if(_currentTab != null)
				_currentTab.Disable();
			
			base.DisableChildren();
		}
		
		private static string GetLockedBunkerText(UserReadGuard user, SceneObject building)
		{
			// The level looked up is one above the required bunker level. Example: a required
			// level of 2 reads the level 3 info. If the bunker is already level 3 or higher and
			// the user meets that level's required user level, or no user level is required, no
			// text is shown. Otherwise the message shows the required user level and level 3.
			var buildingRequiredLevel = user.Sector.GetRequiredBunkerLevel(building);

			if (!buildingRequiredLevel.HasValue)
				return string.Empty;
			
			if(building == null || building.Type == null || building.Type.SaleableInfo == null)
				return string.Empty;

			if (buildingRequiredLevel.HasValue)
				buildingRequiredLevel = buildingRequiredLevel + 1;

			SaleableLevelInfo upgradeInfo = building.Type.SaleableInfo.GetLevelInfo(buildingRequiredLevel.Value);

			if (upgradeInfo == null)
				return string.Empty;

			if (buildingRequiredLevel.HasValue && building.Level >= buildingRequiredLevel.Value)
				if (upgradeInfo.RequiredUserLevel == null || user.Experience.Level >= upgradeInfo.RequiredUserLevel.Value)
					return string.Empty;

			return Localizer.Instance.Localize("forms-bunker-bunkerIsLocked", upgradeInfo.RequiredUserLevel, buildingRequiredLevel);
		}

		private void SetInfo(UserReadGuard user)
		{
			// When the bunker is a quest target, the building-info tab is forced; otherwise the
			// tab saved in the form state is used.
			int newTabNumber = !QuestsUtils.CheckTargetBuilding(BunkerTypeId) ? (int)CurrentState.TabToOpen : 0;

			// When Set returns false the handler is called directly, so the tab is still enabled
			// and saved in the state.
			if (!TabIndex.Set(newTabNumber))
				TabIndexOnChange();

			// Index 0 means all kinds; any other index n maps to kind value n - 1, so index 2
			// filters by kind 1.
			_kindIdFilter = (TroopsKindId)(KindIdDropDown.Index - 1);

			if (KindIdDropDown.Index == 0)
				_kindIdFilter = TroopsKindId.All;

			TroopsInfo.Set(new TroopsInfoControlContext.Data
			{
				FilterSettings = new TroopsFilterHelper.FilterSettings
				{
					OwnerId = user.Id
				},
				
				Filter = new TroopsFilterHelper.Filter
				{
					KindIdfilter = _kindIdFilter,
					CategoryFilter = TroopsFilterCategories.ThisUserInBunker
				}
			});

			// IsBunkerEmpty receives the negated result of CheckIfBunkerIsEmpty, so it is true
			// when that check returns false.
			IsBunkerEmpty.Set(!TroopsInfoHelper.CheckIfBunkerIsEmpty(user));
			TroopsInSectorExistance.Set(!user.Troops.Get().IsEmpty);
		}

		private void TabIndexOnChange()
		{
			// The old tab is disabled first, and the choice is saved in CurrentState so the form
			// reopens on the same tab.
			if(_currentTab != null)
				_currentTab.Disable();

			CurrentState.TabToOpen = (Tab)TabIndex.Value;

			// An index outside the enum leaves _currentTab on the previous tab, which is then
			// enabled again.
			switch((Tab)TabIndex.Value)
			{
				case Tab.BuildingInfo:
					_currentTab = BuildingInfo;
					break;
				case Tab.TroopsInfo:
					_currentTab = TroopsInfo;
					break;
			}

			if(_currentTab != null)
				_currentTab.Enable();
		}
		
		/// <summary>
		/// The current user is both owner and target, and every troop kind is allowed; only the
		/// category and the order differ between the two buttons.
		/// </summary>
		private static void Send(TroopsFilterCategories filterCategory, TroopsOrderId orderId)
		{
			AppViewModel.Forms.Open(FormType.TroopsSendingForm, new TroopsSendingContext.State
			{
				FilterSettings = new TroopsFilterHelper.FilterSettings
				{
					TargetId = AppModel.UserId,
					OwnerId = AppModel.UserId,
					MapObjTypeId = MapObjectTypeId.UserOrLocation
				},
				
				Filter = new TroopsFilterHelper.Filter
				{
					CategoryFilter = filterCategory,
					KindIdfilter = TroopsKindId.All
				},
				
				OrderId = orderId,

				SelectedSectorTroopsPayload = null,
				SelectedBunkerTroops = null
			});
		}

		public void OnClickSendToBunker()
		{
			// Offers all of the user's troops with the bunker order, while returning offers only
			// the troops already inside the bunker.
			Send(TroopsFilterCategories.ThisUserAll, TroopsOrderId.Bunker);
		}
		
		public void OnClickReturnFromBunker()
		{
			Send(TroopsFilterCategories.ThisUserInBunker, TroopsOrderId.Return);
		}
	}
}
