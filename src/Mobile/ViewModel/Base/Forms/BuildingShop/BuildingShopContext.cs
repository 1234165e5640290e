/*
 * Drives the building shop form. It finds the target slot's kind in static data, picks a tab, and
 * fills either the worker list or a building list for that tab. Building lists come from
 * user.Buying.ShopTabs. They are sorted by lock state, then a recommended quest building, then
 * defence points or shop weight, and finally id, and are filtered by slot kind before becoming
 * item data. Tab switches arrive through TabIndex.OnChange, hooked in Initialize, and go through
 * ChangeTab, which writes the chosen tab back into the state. Worker items are cleared when the
 * form is disabled or the user leaves the workers tab.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Core.Model;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Core.Model.Gameplay.Common.SceneObjects;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Forms.Questinfo;
using Assets.Mobile.ViewModel.Base.Helpers;

namespace Assets.Mobile.ViewModel.Base.Forms.BuildingShop
{
	public class BuildingShopContext : FormContext<BuildingShopContext.State>
	{
		/// <summary>
		/// The order must match TabIndex values and the indices of user.Buying.ShopTabs, since both
		/// are cast to and from this enum. OutsideBuildings has no shop list; a flavour that shows
		/// buildings outside the sector fills it itself.
		/// </summary>
		public enum Tabs
		{
			RegularBuildings,
			Workers,
			DefensiveBuildings,
			OutsideBuildings
		}

		/// <summary>
		/// Holds the tab currently filled. GetBuildingsData and the sort comparer read it, so it
		/// must be set before FillBuildingCollections runs.
		/// </summary>
		private Tabs _openedTab;

		public readonly BoolProperty IsShowDefensiveBuildings = new BoolProperty();
		public readonly ContextList<BuildingShopItemContext> RegularBuildings = new ContextList<BuildingShopItemContext>();
		public readonly ContextList<BuildingShopWorkerItemContext> Workers = new ContextList<BuildingShopWorkerItemContext>();
		public readonly ContextList<BuildingShopItemContext> DefensiveBuildings = new ContextList<BuildingShopItemContext>();
		public readonly IntProperty TabIndex = new IntProperty(); // 0 - regular buildings, 1 - workers, 2 - defensive buildings

		public class State
		{
			public int? SlotId;
			public int? ScrollToSceneObjectTypeId;
			public Tabs TabToOpen;
			/// <summary>
			/// When set and the defensive tab is open, only types with more level 1 defence points
			/// than this robot are listed.
			/// </summary>
			public UserRef<SceneObject> CurrentRobotRef;
		}

		protected override void Initialize(UserReadGuard user)
		{
			CheckEmptyState();
			TabIndex.OnChange += TabIndexOnChange;
		}

		protected override void Subscribe(UserReadGuard user)
		{
			Subscriber.Enable(user.Workers.OnChanged);
		}

		protected override void Refresh(UserReadGuard user)
		{
			var slotKind = GetCurrentSlotKind();

			// GetCurrentSlotKind also returns null when SlotId matches no static slot. Only a
			// Workers request is accepted then, and anything else throws.
			if (slotKind == null)
			{
				if (CurrentState.TabToOpen != Tabs.Workers)
					throw new System.NullReferenceException("SlotId must be setted");

				TabIndex.Set((int) CurrentState.TabToOpen);
				ChangeTab(user);
				return;
			}

			// Turret, robot and decor slots force the defensive tab regardless of TabToOpen. Any
			// other slot opens the requested tab.
			switch (slotKind)
			{
				case SlotKindId.Turrets:
				case SlotKindId.Robots:
				case SlotKindId.Decor:
					IsShowDefensiveBuildings.Set(true);
					_openedTab = Tabs.DefensiveBuildings;
					FillBuildingCollections(user, DefensiveBuildings);
					TitleText.SetLocalizedValue(slotKind == SlotKindId.Decor ? "forms-buildingShop-title" : "forms-buildingShop-towerDefence");
					break;
				default:
					TitleText.SetLocalizedValue("forms-buildingShop-title");

					IsShowDefensiveBuildings.Set(false);
					var defensiveBuildingTabIndex = (int) CurrentState.TabToOpen;
					// When TabIndex already holds the requested value, ChangeTab is called
					// directly. Otherwise setting TabIndex leaves it to the OnChange handler to
					// call ChangeTab.
					if (TabIndex.Value == defensiveBuildingTabIndex)
						ChangeTab(user);
					else
						TabIndex.Set(defensiveBuildingTabIndex);
					break;
			}
		}

		protected override void OnDisabled()
		{
			DisableWorkers();
		}

		private void TabIndexOnChange()
		{
			// The handler has no user in scope, so it takes a read guard for this call and
			// disposes it afterwards.
			using (var user = AppModel.ReadUserOrUseCurrent())
			{
				ChangeTab(user);
			}
		}

		protected virtual void ChangeTab(UserReadGuard user)
		{
			// Remembering the previous tab lets the worker list be cleared only when moving away
			// from Workers.
			var previosTab = _openedTab;
			_openedTab = (Tabs) TabIndex.Value;
			// Writing the tab back into the state makes the next Refresh reopen this tab.
			CurrentState.TabToOpen = _openedTab;
			if (_openedTab == Tabs.Workers)
				FillWorkers(user, ConstructionWorkerHelper.GetWorkers(user));
			else
			{
				if (previosTab == Tabs.Workers)
					DisableWorkers();
				FillBuildingCollections(user, RegularBuildings);
			}
		}

		protected virtual void FillWorkers(UserReadGuard user, IEnumerable<BuildingShopWorkerItemContext.Params> items)
		{
			Workers.Set(user, items);
		}

		private void DisableWorkers()
		{
			Workers.Clear();
		}

		private void FillBuildingCollections(UserReadGuard user, ContextList<BuildingShopItemContext> collection)
		{
			var buildingsDataFounded = GetBuildingsData(user);
			var slotKind = GetCurrentSlotKind();
			var lockedTypesData = new Dictionary<long, bool>();

			foreach (var type in buildingsDataFounded)
				lockedTypesData.Add(type.Id, user.Buying.GetBuyingObject(type).Buyable.IsLocked);

			// Example in a non-defensive tab: unlocked types come before locked ones, and among
			// them the recommended quest building comes first. Next, shop weight 5 comes before
			// 10, and any weight comes before none. Remaining ties fall back to ascending id.
			buildingsDataFounded.Sort((a, b) =>
			{
				int value;

				// Sort by lock status
				if (TrySortByLockedStatus(lockedTypesData, a, b, out value))
					return value;

				// Sort by Quest status
				if (TrySortByRecommendedQuest(a, b, out value))
					return value;

				// Sort by DefencePoints or by custom weight
				if (_openedTab == Tabs.DefensiveBuildings)
				{
					if (TrySortByDefencePoints(a, b, out value))
						return value;
				}
				else
				if (TrySortByWeight(a, b, out value))
					return value;

				// Sort by id by default
				return a.Id.CompareTo(b.Id);
			});

			// Index is assigned after filtering, so it is the position among visible items, not in
			// the sorted tab list.
			collection.Set(user,
				buildingsDataFounded
					.Where(sot => IsBuildingVisible(sot, slotKind))
					.Select((sot, index) => CreateContextData(sot, lockedTypesData, index)));
		}

		private List<SceneObjectType> GetBuildingsData(UserReadGuard user)
		{
			List<SceneObjectType> buildingsDataFounded;
			// Both sides use level 1 data. DefenceBonusPoints is nullable, so > is false when
			// either side has no value, and such types are left out.
			if (!CurrentState.CurrentRobotRef.IsNull && _openedTab == Tabs.DefensiveBuildings)
			{
				var sceneObject = CurrentState.CurrentRobotRef.Get(user);
				var sotRobotlevelInfo = sceneObject.Type.BuildingInfo.GetLevelInfo(1);
				buildingsDataFounded = user.Buying.ShopTabs[(int) _openedTab].FindAll(sot =>
				{
					var sotLevelInfo = sot.BuildingInfo.GetLevelInfo(1);
					return sotLevelInfo.DefenceBonusPoints > sotRobotlevelInfo.DefenceBonusPoints;
				});
			}
			else
			{
				// This is the ShopTabs list itself, so the Sort in FillBuildingCollections
				// reorders it in place.
				buildingsDataFounded = user.Buying.ShopTabs[(int) _openedTab];
			}
			return buildingsDataFounded;
		}

		/// <summary>
		/// Returns true with 1 or -1 when exactly one side is locked, which puts unlocked types
		/// first. When both or neither are locked, later rules decide.
		/// </summary>
		private static bool TrySortByLockedStatus(IDictionary<long, bool> lockedTypes, SceneObjectType left, SceneObjectType right, out int value)
		{
			value = 0;

			if (lockedTypes[left.Id] && !lockedTypes[right.Id])
			{
				value = 1;
				return true;
			}

			if (!lockedTypes[left.Id] && lockedTypes[right.Id])
			{
				value = -1;
				return true;
			}

			return false;
		}

		/// <summary>
		/// The recommended type, if set, sorts ahead of every other type. With none set, or when
		/// neither side or both sides match, the comparison defers.
		/// </summary>
		private static bool TrySortByRecommendedQuest(SceneObjectType a, SceneObjectType b, out int value)
		{
			value = 0;

			if (QuestsUtils.RecommendedQuestBuildingTypeId != null)
			{
				var typeId = QuestsUtils.RecommendedQuestBuildingTypeId.Value;

				if (a.Id == typeId && b.Id != typeId)
				{
					value = -1;
					return true;
				}

				if (a.Id != typeId && b.Id == typeId)
				{
					value = 1;
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Compares level 1 defence bonus points in ascending order, so 3 against 7 gives -1. A
		/// type with points comes before one without. Equal or both missing defers.
		/// </summary>
		private static bool TrySortByDefencePoints(SceneObjectType a, SceneObjectType b, out int value)
		{
			value = 0;

			var levelLeft = a.BuildingInfo.GetLevelInfo(1).DefenceBonusPoints;
			var levelRight = b.BuildingInfo.GetLevelInfo(1).DefenceBonusPoints;

			if (levelLeft.HasValue)
			{
				if (!levelRight.HasValue)
				{
					value = -1;
					return true;
				}

				if (levelLeft.Value != levelRight.Value)
				{
					value = levelLeft.Value.CompareTo(levelRight.Value);
					return true;
				}
			}
			else
			if (levelRight.HasValue)
			{
				value = 1;
				return true;
			}

			return false;
		}

		/// <summary>
		/// Same pattern as TrySortByDefencePoints but on the graphics shop weight: lower weight
		/// first, and weighted before unweighted.
		/// </summary>
		private static bool TrySortByWeight(SceneObjectType a, SceneObjectType b, out int value)
		{
			value = 0;

			if (a.GraphicsInfo.ShopWeight != null)
			{
				if (b.GraphicsInfo.ShopWeight == null)
				{
					value = -1;
					return true;
				}

				if (a.GraphicsInfo.ShopWeight.Value != b.GraphicsInfo.ShopWeight.Value)
				{
					value = a.GraphicsInfo.ShopWeight.Value.CompareTo(b.GraphicsInfo.ShopWeight.Value);
					return true;
				}
			}
			else
			if (b.GraphicsInfo.ShopWeight != null)
			{
				value = 1;
				return true;
			}

			return false;
		}

		private BuildingShopItemContext.Data CreateContextData(SceneObjectType sot, IDictionary<long, bool> lockedTypesData, int index)
		{
			return new BuildingShopItemContext.Data
			{
				Type = sot,
				IsLocked = lockedTypesData[sot.Id],
				SlotId = CurrentState.SlotId,
				CurrentRobotRef = CurrentState.CurrentRobotRef,
				Index = index
			};
		}

		/// <summary>
		/// Virtual so a derived form can hide more types. By default only slot-kind mismatches are
		/// hidden.
		/// </summary>
		protected virtual bool IsBuildingVisible(SceneObjectType sot, SlotKindId? slotKind)
		{
			if (IsLockedBySlot(sot, slotKind))
				return false;

			return true;
		}

		private SlotKindId? GetCurrentSlotKind()
		{
			if (CurrentState.SlotId == null)
				return null;

			// A linear search of the static slots by id. A missing slot gives null, the same
			// result as no SlotId.
			var si = StaticData.Current.SlotData.Slots.Find(s => s.Id == CurrentState.SlotId);

			return si == null ? (SlotKindId?) null : si.KindId;
		}

		/// <summary>
		/// With no slot kind nothing is hidden. Otherwise any type whose own slot kind differs,
		/// including one with none, is hidden.
		/// </summary>
		private static bool IsLockedBySlot(SceneObjectType sot, SlotKindId? slotKind)
		{
			return slotKind != null && sot.BuildingInfo.SlotKind != slotKind;
		}
	}
}
