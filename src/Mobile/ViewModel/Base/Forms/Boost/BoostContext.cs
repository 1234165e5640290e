/*
 * Drives a form that shows how far one running timed process has got and lets the user finish it
 * early. The process can be a building, technology, inventory item, troops order or queue, skill,
 * dragon ability, daily quest, moving units, tower emitter or fortification upgrade, or external
 * building. The user finishes it by paying gold after a purchase check, or by using owned boost
 * items taken from the black market. A State, picked by constructor, holds the target reference
 * and its BoostActionType, and copies the target's timing into a ConstructionViewModelInfo that
 * the progress and price code reads. Refresh runs the empty-state check, common data, the progress
 * check and the button state in that order, and RefreshOnNormalized redoes the time text and
 * price. When the target is finished or gone, the methods close the form or return to the previous
 * one.
 */
namespace Assets.Mobile.ViewModel.Base.Forms.Boost
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using Core.Model;
	using Core.Model.Gameplay;
	using Core.Model.Gameplay.Common;
	using Core.Model.Gameplay.Common.SceneObjects;
	using Core.Model.Gameplay.Common.SceneObjectTypes.Info;
	using Core.Model.Gameplay.Dragon.Data;
	using Core.Model.Gameplay.Locations;
	using Core.Model.Gameplay.Locations.Towers;
	using Core.Model.Gameplay.Locations.Towers.Commands;
	using Core.Model.Gameplay.Quests.Data;
	using Core.Model.Gameplay.Shop;
	using Core.Model.Gameplay.Shop.BlackMarket.Data;
	using Core.Model.Gameplay.Shop.Commands;
	using Core.Model.Gameplay.Skills;
	using Core.Model.Gameplay.Static;
	using Core.Model.Gameplay.Troops;
	using Core.Model.Gameplay.Units;
	using Core.ViewModel;
	using Core.ViewModel.Common.Contextes;
	using Core.ViewModel.Common.Contextes.Core;
	using Core.ViewModel.Common.Misc;
	using Forms.BlackMarket;
	using Forms.BuildingInfo;
	using Helpers;

	/// <summary>
	/// Form context whose State picks the target; almost every method switches on
	/// CurrentState.BoostType, so a new BoostActionType needs a case in each switch that throws on
	/// unknown values.
	/// </summary>
	public class BoostContext : FormContext<BoostContext.State>
	{
		#region Properties

		/// <summary>
		/// Fraction of the work already done, from 0 to 1, set in ResetProgress; 0 when progress
		/// cannot be read.
		/// </summary>
		public readonly FloatProperty StartValue = new FloatProperty();
		/// <summary>
		/// Seconds left, set in ResetProgress; positive infinity when the generic branch cannot
		/// read a time left.
		/// </summary>
		public readonly FloatProperty LeftTime = new FloatProperty();
		public readonly StringProperty DevelopTime = new StringProperty();
		public readonly BoolProperty ShowDuration = new BoolProperty();
		/// <summary>
		/// Formatted time left minus the free-boost window, filled at the end of SetBoostData.
		/// </summary>
		public readonly StringProperty FreeBoostLeftTime = new StringProperty();
		public readonly StringProperty BoostCost = new StringProperty();
		/// <summary>
		/// True when there is no price or the gold price is below 0.01; daily quests always set it
		/// false.
		/// </summary>
		public readonly BoolProperty FreeBoost = new BoolProperty();
		/// <summary>
		/// Set true while a boost command is starting, and by SetFreeBoostButtonState for units
		/// moving forward.
		/// </summary>
		public readonly BoolProperty HideButton = new BoolProperty();
		public readonly StringProperty TotalTrainingTime = new StringProperty();
		public readonly StringProperty UnitTypeName = new StringProperty();
		public readonly StringProperty UnitsCount = new StringProperty();
		public readonly BoolProperty IsQueue = new BoolProperty();
		public readonly BoolProperty IsOrder = new BoolProperty();
		/// <summary>
		/// Set true for buildings, technologies and inventory items in SetCommonData, and cleared
		/// whenever the boost turns out to be free or the target is a daily quest.
		/// </summary>
		public readonly BoolProperty FreeBoostComing = new BoolProperty();
		/// <summary>
		/// Integer copy of CurrentState.BoostType for bindings, written in SetCommonData.
		/// </summary>
		public readonly IntProperty BoostActionType = new IntProperty();
		/// <summary>
		/// Owned boost items for this target, filled by FillBoostList and ordered by the comparison
		/// from Sort.
		/// </summary>
		public readonly ContextList<BoostItemContext> Boosts = new ContextList<BoostItemContext>();

		#endregion
		#region Data

		/// <summary>
		/// Direction the units were moving when first seen; assigned only when exactly one of the
		/// back and forward states is set, so it keeps its earlier value otherwise and stays None
		/// until then.
		/// </summary>
		private MovingTroopsState _movingTroopsStateOnInit;
		/// <summary>
		/// Price of an instant boost from SetBoostData; null is shown as free, and OnBoost does
		/// nothing while it is null.
		/// </summary>
		private Resources _boostCost;
		/// <summary>
		/// Set in SetBoostData for moving units: true when they move forward, false when they move
		/// back.
		/// </summary>
		private bool _unitStateForward;

		#endregion
		#region Nested

		/// <summary>
		/// Describes the boost target. Each constructor fills one reference (or id) and the
		/// matching BoostType, and leaves the other references at their defaults. Only
		/// ConstructionInfo changes after construction.
		/// </summary>
		public class State
		{
			#region Properties

			public BoostActionType BoostType { get; private set; }
			public TroopsGroupId TroopsGroupId { get; private set; }
			public TowerFortificationTypeId TowerForiFortificationTypeId { get; private set; }
			public UserRef<QuestState> QuestStateRef { get; private set; }
			public UserRef<SceneObject> SoRef { get; private set; }
			public UserRef<TroopsOrder> OrderRef { get; private set; }
			public UserRef<Unit> UnitsRef { get; private set; }
			public UserRef<Skill> SkillRef { get; private set; }
			public UserRef<Ability> AbilityRef { get; private set; }
			public UserRef<Location> LocationRef { get; private set; }
			public ConstructionViewModelInfo ConstructionInfo { get; private set; }
			public bool MovingTroopsForwardFlag { get; private set; }
			public int ExternalBuildingId { get; private set; }

			#endregion
			#region Constructor

			/// <summary>
			/// Leaves BoostType at None.
			/// </summary>
			public State()
			{
			}

			/// <summary>
			/// Reads the user to sort the scene object by its type; a type that is none of
			/// building, technology or inventory item leaves BoostType at None.
			/// </summary>
			public State(UserRef<SceneObject> soRef)
			{
				SoRef = soRef;
				using (var user = AppModel.ReadUserOrUseCurrent())
				{
					var type = SoRef.Get(user).Type;
					if (type.IsBuilding)
						BoostType = BoostActionType.Building;
					else if (type.IsTechnology)
						BoostType = BoostActionType.Technology;
					else if (type.IsInventoryItem)
						BoostType = BoostActionType.InventoryItem;
				}
			}

			public State(UserRef<TroopsOrder> orderRef)
			{
				OrderRef = orderRef;
				BoostType = BoostActionType.TroopsOrder;
			}

			public State(TroopsGroupId troopsGroupId)
			{
				TroopsGroupId = troopsGroupId;

				BoostType = BoostActionType.TroopsQueue;
			}

			/// <summary>
			/// The forward flag is captured once here, so FillBoostList filters by the direction at
			/// creation time, not the current one.
			/// </summary>
			public State(UserRef<Unit> units)
			{
				UnitsRef = units;
				BoostType = BoostActionType.UnitsMoving;

				using (var user = AppModel.ReadUserOrUseCurrent())
					MovingTroopsForwardFlag = units.Get(user).StateMovingForward != null;

			}

			public State(UserRef<Skill> skill)
			{
				SkillRef = skill;
				BoostType = BoostActionType.Skill;
			}

			public State(UserRef<Ability> abilityRef)
			{
				AbilityRef = abilityRef;
				BoostType = BoostActionType.DragonAbility;
			}

			public State(UserRef<QuestState> questStateRef)
			{
				QuestStateRef = questStateRef;
				BoostType = BoostActionType.DailyQuest;
			}

			public State(UserRef<Location> locationRef)
			{
				LocationRef = locationRef;
				BoostType = BoostActionType.EmitterUpgrading;
			}

			/// <summary>
			/// Fortification upgrade on a tower location; the type id picks the fortification
			/// inside that location's tower data.
			/// </summary>
			public State(UserRef<Location> locationRef, TowerFortificationTypeId fortificationTypeId)
			{
				LocationRef = locationRef;
				TowerForiFortificationTypeId = fortificationTypeId;
				BoostType = BoostActionType.FortificationUpgrading;
			}

			/// <summary>
			/// External buildings are identified by a plain id and looked up again on every use.
			/// </summary>
			public State(int externalBuildingId)
			{
				ExternalBuildingId = externalBuildingId;
				BoostType = BoostActionType.ExternalBuilding;
			}

			#endregion
			#region Methods

			public SceneObject GetSceneObject(UserReadGuard user)
			{
				return SoRef.Get(user);
			}

			public TroopsOrder GetTroopsOrder(UserReadGuard user)
			{
				return OrderRef.Get(user);
			}

			public Skill GetSkill(UserReadGuard user)
			{
				return SkillRef.Get(user);
			}

			public Ability GetAbility(UserReadGuard user)
			{
				return AbilityRef.Get(user);
			}

			#endregion
			#region ConstructionInfo methods

			/// <summary>
			/// Copies the target's start and finish timing into one ConstructionViewModelInfo,
			/// created on the first call and reused after that, so every refresh updates the same
			/// object. None and any unlisted value throw.
			/// </summary>
			public void SetConstructionInfo(UserReadGuard user)
			{
				if (ConstructionInfo == null)
					ConstructionInfo = new ConstructionViewModelInfo();

				switch (BoostType)
				{
					case BoostActionType.Building:
					case BoostActionType.Technology:
					case BoostActionType.InventoryItem:
						var ci = SoRef.Get(user).ConstructionInfo;
						ConstructionInfo.Set(ci);
						break;
					case BoostActionType.TroopsOrder:
						// The finish time is the normalized current time plus the order's time
						// left; an unknown time left passes a null finish.
						var start = user.Troops.Factory.GetOrderTotalStartTime(OrderRef.Get(user));
						var trainingTime = user.Troops.Factory.GetOrderTotalTimeLeft(OrderRef.Get(user), false);
						ConstructionInfo.Set(start, trainingTime != null ? user.Normalization.Time + trainingTime : null);
						break;
					case BoostActionType.TroopsQueue:
						ConstructionInfo.Set(user, TroopsGroupId);
						break;
					case BoostActionType.Skill:
						var skill = SkillRef.Get(user).ConstructionInfo;
						ConstructionInfo.Set(skill);
						break;
					case BoostActionType.DragonAbility:
						var ability = AbilityRef.Get(user).ConstructionInfo;
						ConstructionInfo.Set(ability);
						break;
					case BoostActionType.DailyQuest:
						var state = QuestStateRef.Get(user);
						// A quest without both a start and a deadline leaves the previous timing
						// in place.
						if (state.TimeStarted != null && state.TimeDeadline != null)
							ConstructionInfo.Set(state.TimeStarted.Value, state.TimeDeadline.Value);
						break;
					case BoostActionType.UnitsMoving:
						ConstructionInfo.Set(UnitsRef);
						break;
					case BoostActionType.FortificationUpgrading:
						var fortificationLocation = LocationRef.Get(user);
						var fortificationTowerData = fortificationLocation.GameData.TowerData;
						// The fortification is matched by type id; if none matches, the timing
						// stays as it was.
						var towerFortification = fortificationTowerData.FortificationData.Fortifications.FirstOrDefault(fortification => fortification.TypeId == TowerForiFortificationTypeId);
						if (towerFortification != null)
							ConstructionInfo.Set(towerFortification.StartUpgradeTime, towerFortification.FinishUpgradeTime);
						break;
					case BoostActionType.EmitterUpgrading:
						var location = LocationRef.Get(user);
						var towerData = location.GameData.TowerData;
						ConstructionInfo.Set(towerData.UpgradeStartTime, towerData.UpgradeFinishTime);
						break;
					case BoostActionType.ExternalBuilding:
						// A building that is gone leaves ConstructionInfo unchanged.
						var externalBuilding = user.ExternalBuildings.GetBuildingById(ExternalBuildingId);
						if (externalBuilding != null)
							ConstructionInfo.Set(externalBuilding.ConstructionInfo);
						break;
					default:
						throw new ArgumentOutOfRangeException();
				}
			}

			#endregion
			#region Enums

			/// <summary>
			/// Values are published as ints through the BoostActionType property, so reordering
			/// them changes what bindings receive.
			/// </summary>
			public enum BoostActionType
			{
				None,
				Building,
				Technology,
				TroopsOrder,
				TroopsQueue,
				Skill,
				InventoryItem,
				DragonAbility,
				DailyQuest,
				UnitsMoving,
				EmitterUpgrading,
				FortificationUpgrading,
				ExternalBuilding
			}

			#endregion
		}

		/// <summary>
		/// Direction of moving units when the form first reads them.
		/// </summary>
		public enum MovingTroopsState
		{
			None,
			Back,
			Forward,
		}

		#endregion
		#region Methods

		protected override void Initialize(UserReadGuard user)
		{
			TitleText.SetLocalizedValue("forms-boost-header");
		}

		/// <summary>
		/// Always listens to normalization and black market item changes. Adds one model event per
		/// target kind, filtered so that only changes to this target trigger a refresh. UnitsMoving
		/// adds nothing more.
		/// </summary>
		protected override void Subscribe(UserReadGuard user)
		{
			Subscriber.EnableOnNormalized(user);
			Subscriber.Enable(user.BlackMarket.ItemsChanged);

			switch (CurrentState.BoostType)
			{
				case State.BoostActionType.None:
					break;
				case State.BoostActionType.Building:
					Subscriber.Enable<SceneObject>(
						user.Sector.OnBuildingFinished,
						o =>
						{
							// The target is resolved again on each event, so the check compares
							// against the current object.
							var current = CurrentState.GetSceneObject(user);
							return current != null && o == current;
						});
					break;
				case State.BoostActionType.Technology:
					Subscriber.Enable(
						user.Technologies.OnChanged,
						(SceneObject o) =>
						{
							var current = CurrentState.GetSceneObject(user);
							return current != null && o == current;
						});
					break;
				case State.BoostActionType.TroopsOrder:
				case State.BoostActionType.TroopsQueue:
					// One handler serves both troop kinds: an order matches by id, and a queue
					// matches when the changed order's type belongs to the same troops group.
					Subscriber.Enable(
						user.Troops.Factory.OnTroopsOrderChanged,
						(TroopsOrder o) =>
						{
							var order = CurrentState.OrderRef.Get(user);
							if (order != null
								&& CurrentState.BoostType == State.BoostActionType.TroopsOrder
								&& o.Id == order.Id)
								return true;
							if (CurrentState.BoostType == State.BoostActionType.TroopsQueue
								&& StaticData.GetObjectType(o.TypeId).TroopsInfo.GroupId == CurrentState.TroopsGroupId)
								return true;
							return false;
						});
					Subscriber.Enable(user.Troops.OnTroopsChanged);
					break;
				case State.BoostActionType.Skill:
					Subscriber.Enable(
						user.Skills.OnChanged,
						(Skill o) =>
						{
							var current = CurrentState.GetSkill(user);
							return current != null && o == current;
						});
					break;
				case State.BoostActionType.InventoryItem:
					Subscriber.Enable(
						user.Inventory.OnInventoryChanged);
					break;
				case State.BoostActionType.DragonAbility:
					Subscriber.Enable(
						user.Dragon.OnChanged);
					break;
				case State.BoostActionType.DailyQuest:
					// The quest state is resolved once here and compared by reference in the
					// filter.
					var questState = CurrentState.QuestStateRef.Get(user);
					Subscriber.Enable(
						user.Quests.QuestStateChanged,
						state => questState != null && state == questState);
					break;
				case State.BoostActionType.UnitsMoving:
					break;
				case State.BoostActionType.EmitterUpgrading:
				case State.BoostActionType.FortificationUpgrading:
					Subscriber.Enable(
						user.Locations.LocationsChanged);
					break;
				case State.BoostActionType.ExternalBuilding:
					Subscriber.Enable(user.ExternalBuildings.OnChanged);
					break;
				default:
					throw new ArgumentOutOfRangeException();
			}
		}

		/// <summary>
		/// The order matters. SetCommonData fills ConstructionInfo, which CheckProgress and
		/// ResetProgress read. SetFreeBoostButtonState reads _unitStateForward, which SetBoostData
		/// sets inside SetCommonData.
		/// </summary>
		protected override void Refresh(UserReadGuard user)
		{
			if (!AppModel.IsActive)
				throw new InvalidOperationException("Cannot init BoostContext without StaticData");

			CheckEmptyState();
			SetCommonData(user);
			CheckProgress(user);
			SetFreeBoostButtonState();
		}

		/// <summary>
		/// Hides the buy button only for units moving forward; every other kind shows it.
		/// </summary>
		private void SetFreeBoostButtonState()
		{
			bool state;
			switch (CurrentState.BoostType)
			{
				case State.BoostActionType.Building:
				case State.BoostActionType.Technology:
				case State.BoostActionType.TroopsOrder:
				case State.BoostActionType.TroopsQueue:
				case State.BoostActionType.Skill:
				case State.BoostActionType.InventoryItem:
				case State.BoostActionType.DragonAbility:
				case State.BoostActionType.DailyQuest:
				case State.BoostActionType.EmitterUpgrading:
				case State.BoostActionType.FortificationUpgrading:
				case State.BoostActionType.ExternalBuilding:
					state = false;
					break;
				case State.BoostActionType.UnitsMoving:
					state = _unitStateForward;
					break;
				default:
					throw new ArgumentOutOfRangeException();
			}

			HideButton.Set(state);
		}

		/// <summary>
		/// Redoes only the time text and the price, not the item list or the progress bar.
		/// </summary>
		protected override void RefreshOnNormalized(UserReadGuard user)
		{
			SetProgressTime(user);
			SetBoostData(user);
		}

		/// <summary>
		/// Records the units' initial direction, refreshes the construction timing, sets the flags
		/// for the order, queue and free-boost views, rebuilds the item list, then sets the time
		/// text and price.
		/// </summary>
		public void SetCommonData(UserReadGuard user)
		{
			bool boostOrder;
			bool boostQueue;
			bool freeBoostComing;

			string unitTypeName;

			// Only moving-unit targets carry a unit reference; for all other kinds this block is
			// skipped.
			if (!CurrentState.UnitsRef.IsNull)
			{
				Unit units = CurrentState.UnitsRef.Get(user);

				if (units.StateMovingBack != null && units.StateMovingForward == null)
				{
					_movingTroopsStateOnInit = MovingTroopsState.Back;
				}
				else if (units.StateMovingBack == null && units.StateMovingForward != null)
				{
					_movingTroopsStateOnInit = MovingTroopsState.Forward;
				}
			}

			FreeBoostComing.Set(false);
			BoostActionType.Set((int)(CurrentState.BoostType));

			// Must run before SetProgressTime and SetBoostData below, which read ConstructionInfo.
			CurrentState.SetConstructionInfo(user);
			switch (CurrentState.BoostType)
			{
				case State.BoostActionType.Building:
				case State.BoostActionType.Technology:
				case State.BoostActionType.InventoryItem:
					freeBoostComing = true;
					boostQueue = false;
					boostOrder = false;
					unitTypeName = string.Empty;
					break;
				case State.BoostActionType.TroopsOrder:
					boostOrder = true;
					boostQueue = false;
					// Only troop orders show a unit type name, taken from the static data of the
					// ordered type.
					unitTypeName = StaticData.GetObjectType(CurrentState.OrderRef.Get(user).TypeId).Name;
					freeBoostComing = false;
					break;
				case State.BoostActionType.TroopsQueue:
					boostOrder = false;
					boostQueue = true;
					freeBoostComing = false;
					unitTypeName = string.Empty;
					break;
				default:
					boostOrder = false;
					boostQueue = false;
					freeBoostComing = false;
					unitTypeName = string.Empty;
					break;
			}

			UnitTypeName.Set(unitTypeName);
			IsOrder.Set(boostOrder);
			IsQueue.Set(boostQueue);
			FreeBoostComing.Set(freeBoostComing);

			FillBoostList(user, CurrentState.BoostType);

			SetProgressTime(user);
			SetBoostData(user);
		}

		/// <summary>
		/// Builds one BoostItemContext.State for each owned item that fits this target. If the
		/// bought items are null, it returns and leaves Boosts as it was.
		/// </summary>
		private void FillBoostList(UserReadGuard user, State.BoostActionType boostType)
		{
			var allBoostedItems = user.BlackMarket.BoughtItems;
			if (allBoostedItems == null)
				return;

			var boostsToShow = new List<BoostItemContext.State>();

			IEnumerable<BlackMarketItemBaseContext.Parameters> items;
			switch (CurrentState.BoostType)
			{
				case State.BoostActionType.Building:
				case State.BoostActionType.Technology:
				case State.BoostActionType.TroopsOrder:
				case State.BoostActionType.TroopsQueue:
				case State.BoostActionType.Skill:
				case State.BoostActionType.InventoryItem:
				case State.BoostActionType.DragonAbility:
				case State.BoostActionType.DailyQuest:
				case State.BoostActionType.UnitsMoving:
				case State.BoostActionType.ExternalBuilding:
					// Non-tower targets offer owned send-troops boosts followed by owned
					// construction boosts.
					items = BlackMarketItemsProvider.GetSendTroopsBoostItems(user, BlackMarketItemsProvider.State.OwnItemsOnly)
						.Concat(BlackMarketItemsProvider.GetConstructionItems(user, BlackMarketItemsProvider.State.OwnItemsOnly));
					break;
				case State.BoostActionType.EmitterUpgrading:
				case State.BoostActionType.FortificationUpgrading:
					items = BlackMarketItemsProvider.GetTowerBoostItems(user, BlackMarketItemsProvider.State.OwnItemsOnly);
					break;
				default:
					// None or any unlisted kind returns to the previous form without touching
					// Boosts.
					AppViewModel.Forms.OpenPrevious();
					return;
			}
			foreach (var blackMarketItemBaseContextParameters in items)
			{
				// Filter rules: items with count 0 are skipped. Tower upgrades keep only items
				// with tower upgrade data. Other targets created with units moving forward drop
				// items with TimeSeconds above 0, and all others drop items with SpeedUpCoeficient
				// above 0. So a forward-moving unit gets only items without a time amount, and
				// everything else gets only items without a speed coefficient.
				bool towersUpgrade = CurrentState.BoostType == State.BoostActionType.EmitterUpgrading || CurrentState.BoostType == State.BoostActionType.FortificationUpgrading;
				if (blackMarketItemBaseContextParameters.Count == 0)
					continue;
				if (towersUpgrade && blackMarketItemBaseContextParameters.Item.BoostTowerUpgradeData == null)
					continue;
				if (!towersUpgrade && CurrentState.MovingTroopsForwardFlag && blackMarketItemBaseContextParameters.Item.BoostData.TimeSeconds > 0)
					continue;
				if (!towersUpgrade && !CurrentState.MovingTroopsForwardFlag && blackMarketItemBaseContextParameters.Item.BoostData.SpeedUpCoeficient > 0)
					continue;

				// Targets without a location give a null here, and the item gets LocationId 0.
				Location location = CurrentState.LocationRef.Get(user);
				var state = new BoostItemContext.State
					{
						Item = blackMarketItemBaseContextParameters.Item,
						Count = blackMarketItemBaseContextParameters.Count,
						SoRef = CurrentState.SoRef,
						OrderRef = CurrentState.OrderRef,
						BoostTypeId = boostType,
						QuestStateRef = CurrentState.QuestStateRef,
						TroopsGroupId = CurrentState.TroopsGroupId,
						UnitRef = CurrentState.UnitsRef,
						SkillRef = CurrentState.SkillRef,
						AbilityRef = CurrentState.AbilityRef,
						IsTroopsGoingBack = _movingTroopsStateOnInit == MovingTroopsState.Back,
						IdToUse = blackMarketItemBaseContextParameters.ItemId,
                        FortificationTypeId = CurrentState.TowerForiFortificationTypeId,
                        LocationId = location != null ? location.Id : 0,
                        ExternalBuildingId = CurrentState.ExternalBuildingId
					};
				// Starting or finishing an item marks this form dirty so it refreshes.
				state.OnStart.Subscribe(MarkAsDirty, null);
				state.OnFinish.Subscribe(MarkAsDirty, null);
				boostsToShow.Add(state);
			}

			// The comparer is set before the list so the new items are ordered by it.
			Boosts.SetComparer(Sort(boostType));
			Boosts.Set(boostsToShow);
		}

		/// <summary>
		/// Picks the ordering. Units moving forward sort by acceleration coefficient, ascending.
		/// Tower upgrades put items with a positive coefficient first, ordered by coefficient, then
		/// the rest ordered by seconds. All other targets sort by seconds, ascending. For example,
		/// tower items with coefficients 0.5, 0 and 0.2 come out as 0.2, 0.5, then the
		/// zero-coefficient item.
		/// </summary>
		private Comparison<BoostItemContext> Sort(State.BoostActionType boostType)
		{
			if (boostType == State.BoostActionType.UnitsMoving && _movingTroopsStateOnInit == MovingTroopsState.Forward)
			{
				return (BoostItemContext context, BoostItemContext itemContext) => context.AccelerationCoefficient.CompareTo(itemContext.AccelerationCoefficient);
			}
			if (boostType == State.BoostActionType.EmitterUpgrading || boostType == State.BoostActionType.FortificationUpgrading)
			{
				return (BoostItemContext context, BoostItemContext itemContext) =>
				{
					bool contextHasCoefficient = context.AccelerationCoefficient > 0;
					bool itemContextHasCoefficient = itemContext.AccelerationCoefficient > 0;
					if (contextHasCoefficient && !itemContextHasCoefficient)
						return -1;

					if (itemContextHasCoefficient && !contextHasCoefficient)
						return 1;

					if (contextHasCoefficient)
						return context.AccelerationCoefficient.CompareTo(itemContext.AccelerationCoefficient);
					return context.AccelerationSeconds.CompareTo(itemContext.AccelerationSeconds);
				};
			}

			return (context, itemContext) => context.AccelerationSeconds.CompareTo(itemContext.AccelerationSeconds);
		}

		/// <summary>
		/// Leaves the form when the target is no longer in progress: a building closes the form,
		/// and the other kinds return to the previous one. Otherwise it updates the progress
		/// values.
		/// </summary>
		private void CheckProgress(UserReadGuard user)
		{
			var so = CurrentState.SoRef.Get(user);
			var order = CurrentState.OrderRef.Get(user);

			switch (CurrentState.BoostType)
			{
				case State.BoostActionType.Building:
					var buildings = user.Sector.GetBuildingInConstructionProgress(true);
					// A building that is no longer in the under-construction list has finished or
					// gone.
					if (buildings.All(o => o != so))
					{
						AppViewModel.Forms.Close();
						return;
					}
					break;
				case State.BoostActionType.Technology:
					if (!so.InProgress)
					{
						AppViewModel.Forms.OpenPrevious();
						return;
					}
					break;
				case State.BoostActionType.InventoryItem:
					if (user.Inventory.Items.All(o => o != so))
					{
						AppViewModel.Forms.OpenPrevious();
						return;
					}
					break;
				case State.BoostActionType.TroopsOrder:
					if (user.Troops.Factory.GetOrdersInProgress().All(troopsOrder => troopsOrder != order))
					{
						AppViewModel.Forms.OpenPrevious();
						return;
					}
					break;
				case State.BoostActionType.TroopsQueue:
					// An empty queue for the group means there is nothing left to boost.
					var orders = user.Troops.Factory.GetOrders(CurrentState.TroopsGroupId);
					if (orders.Length == 0)
					{
						AppViewModel.Forms.OpenPrevious();
						return;
					}
					break;
				case State.BoostActionType.DailyQuest:
					var state = CurrentState.QuestStateRef.Get(user);
					if (state.StateId == QuestStateId.Completed)
					{
						AppViewModel.Forms.OpenPrevious();
						return;
					}
					break;
				case State.BoostActionType.Skill:
					var skill = CurrentState.SkillRef.Get(user);
					if (!skill.ConstructionInfo.IsInProgress)
					{
						AppViewModel.Forms.OpenPrevious();
						return;
					}
					break;
				case State.BoostActionType.DragonAbility:
					var ability = CurrentState.AbilityRef.Get(user);
					if (!ability.ConstructionInfo.IsInProgress)
					{
						AppViewModel.Forms.OpenPrevious();
						return;
					}
					break;
				case State.BoostActionType.UnitsMoving:
				{
					if (!CurrentState.UnitsRef.IsNull)
					{
						Unit units = CurrentState.UnitsRef.Get(user);
						// Only units that were first seen moving back and no longer have a back
						// state close the form; forward-moving units are never closed here.
						bool gotBack = _movingTroopsStateOnInit == MovingTroopsState.Back && units.StateMovingBack == null;
						if (gotBack)
						{
							AppViewModel.Forms.Close();
							return;
						}
					}
					break;
				}
				case State.BoostActionType.EmitterUpgrading:
				{
					if (!CurrentState.LocationRef.IsNull)
					{
						if (!user.Locations.IsTowerInProgress(CurrentState.LocationRef.Get(user)))
						{
							AppViewModel.Forms.OpenPrevious();
							return;
						}
					}
					break;
				}
				case State.BoostActionType.FortificationUpgrading:
				{
					if (!CurrentState.LocationRef.IsNull)
					{
						if (!user.Locations.IsForticationInProgress(CurrentState.LocationRef.Get(user), CurrentState.TowerForiFortificationTypeId))
						{
							AppViewModel.Forms.OpenPrevious();
							return;
						}
					}
					break;
				}
				case State.BoostActionType.ExternalBuilding:
				{
					// A building that is gone or no longer under construction ends the boost.
					var building = user.ExternalBuildings.GetBuildingById(CurrentState.ExternalBuildingId);
					if (building == null || building.ConstructionInfo == null || !building.ConstructionInfo.IsInProgress)
					{
						AppViewModel.Forms.OpenPrevious();
						return;
					}
					break;
				}
				default:
					throw new ArgumentOutOfRangeException();
			}

			// Reached only when the target is still in progress.
			ResetProgress(user);
		}

		/// <summary>
		/// A troops queue shows its whole queue time in full format. Other kinds show the short
		/// time left only when at least one second remains; 0.4 seconds or a null time hides the
		/// duration.
		/// </summary>
		public void SetProgressTime(UserReadGuard user)
		{
			switch (CurrentState.BoostType)
			{
				case State.BoostActionType.TroopsQueue:
					var time = CurrentState.ConstructionInfo.GetTotalQeueueTime(user);
					TotalTrainingTime.Set(FormatHelper.GetDateTimeString(time, DateFormatModes.Full, true));
					break;
				case State.BoostActionType.Building:
				case State.BoostActionType.Technology:
				case State.BoostActionType.TroopsOrder:
				case State.BoostActionType.Skill:
				case State.BoostActionType.InventoryItem:
				case State.BoostActionType.DragonAbility:
				case State.BoostActionType.DailyQuest:
				case State.BoostActionType.UnitsMoving:
				case State.BoostActionType.EmitterUpgrading:
				case State.BoostActionType.FortificationUpgrading:
				case State.BoostActionType.ExternalBuilding:
					var leftTime = CurrentState.ConstructionInfo.GetLeftTime(user);
					if (leftTime != null)
					{
						if (leftTime.Value.TotalSeconds >= 1)
						{
							ShowDuration.Set(true);
							var lt = CurrentState.ConstructionInfo.GetLeftTime(user);
							if (lt != null)
								DevelopTime.Set(FormatHelper.GetDateTimeString(lt.Value, DateFormatModes.Short));
						}
						else
							ShowDuration.Set(false);
					}
					else
						ShowDuration.Set(false);
					break;
				default:
					throw new ArgumentOutOfRangeException();
			}
		}

		/// <summary>
		/// Fills UnitsCount for troop orders. Daily quests and moving units then use their own
		/// progress sources, and every other kind, troop orders included, uses ConstructionInfo.
		/// </summary>
		private void ResetProgress(UserReadGuard user)
		{
			if (CurrentState.BoostType == State.BoostActionType.TroopsOrder)
			{
				var order = CurrentState.OrderRef.Get(user);
				var maxUnitsCount = order.TotalCount;
				var currentUnitsCount = order.PendingCount;
				// Shows trained over total: TotalCount 10 and PendingCount 3 give "(7/10)".
				UnitsCount.Set(string.Format("({0}/{1})", maxUnitsCount - currentUnitsCount, maxUnitsCount));
			}

			if (CurrentState.BoostType == State.BoostActionType.DailyQuest)
			{
				var state = CurrentState.QuestStateRef.Get(user);
				if (state.TimeDeadline == null || state.TimeStarted == null)
					return;

				var left = (state.TimeDeadline.Value - user.Normalization.Time).TotalSeconds;
				var total = (state.TimeDeadline.Value - state.TimeStarted.Value).TotalSeconds;
				// Started 10:00, deadline 12:00, now 11:30: left is 1800 s, total is 7200 s, start
				// value is 1 − 0.25 = 0.75.
				var startValue = 1 - (left / total);

				StartValue.Set((float)startValue);
				LeftTime.Set((float)left);
			}
			else if (CurrentState.BoostType == State.BoostActionType.UnitsMoving)
			{
				Unit units = CurrentState.UnitsRef.Get(user);

				if (units.Progress == null || units.LeftTime == null)
					return;

				// Unit progress is a percentage; 40 becomes 0.4.
				float startValue = units.Progress.Value / 100f;

				StartValue.Set(startValue);
				LeftTime.Set((float)units.LeftTime.Value.TotalSeconds);
			}
			else
			{
				var progress = CurrentState.ConstructionInfo.GetProgress(user);
				var left = CurrentState.ConstructionInfo.GetLeftTime(user);
				if (left != null && progress != null)
				{
					// Progress is a percentage, scaled to the 0–1 range of StartValue.
					StartValue.Set(progress.Value / 100);
					if (CurrentState.ConstructionInfo.GetLeftTime(user) == null)
						return;
					var lt = CurrentState.ConstructionInfo.GetLeftTime(user);
					if (lt != null)
						LeftTime.Set((float)lt.Value.TotalSeconds);
				}
				else
				{
					// Without timing, the bar shows empty and an unbounded time left.
					StartValue.Set(0);
					LeftTime.Set(float.PositiveInfinity);
				}
			}
		}

		/// <summary>
		/// Works out the instant price for the target and returns to the previous form when the
		/// target is no longer in progress. An early return skips the price display updates below.
		/// </summary>
		private void SetBoostData(UserReadGuard user)
		{
			switch (CurrentState.BoostType)
			{
				case State.BoostActionType.Building:
				case State.BoostActionType.Technology:
				case State.BoostActionType.InventoryItem:
					// For scene objects the price is read before the in-progress check.
					_boostCost = user.Shop.GetInstantObjectBoostPrice(CurrentState.GetSceneObject(user));

					if (!CurrentState.SoRef.Get(user).InProgress)
					{
						AppViewModel.Forms.OpenPrevious();
						return;
					}
					break;
				case State.BoostActionType.TroopsOrder:
					_boostCost = user.Shop.GetInstantTroopsOrderPrice(CurrentState.GetTroopsOrder(user));
					break;
				case State.BoostActionType.TroopsQueue:
					var orders = user.Troops.Factory.GetOrders(CurrentState.TroopsGroupId);
					if (orders == null || orders.Length == 0)
					{
						AppViewModel.Forms.OpenPrevious();
						return;
					}
					// The queue price covers every order in the group.
					_boostCost = user.Shop.GetInstantTroopsQueuePrice(orders);
					break;
				case State.BoostActionType.DailyQuest:
					var state = CurrentState.QuestStateRef.Get(user);
					_boostCost = user.Shop.GetInstantObjectPrice(BoostTypeId.DailyQuest, state.QuestId);
					break;
				case State.BoostActionType.Skill:
					var skill = CurrentState.SkillRef.Get(user);
					if (!skill.ConstructionInfo.IsInProgress)
					{
						AppViewModel.Forms.OpenPrevious();
						return;
					}
					_boostCost = user.Shop.GetInstantObjectPrice(BoostTypeId.InstantSkill, skill.TypeId);
					break;
				case State.BoostActionType.DragonAbility:
					var ability = CurrentState.AbilityRef.Get(user);
					if (!ability.ConstructionInfo.IsInProgress)
					{
						AppViewModel.Forms.OpenPrevious();
						return;
					}
					_boostCost = user.Shop.GetInstantObjectPrice(BoostTypeId.InstantDragonAbility, ability.TypeId);
					break;
				case State.BoostActionType.UnitsMoving:
				{
					var units = CurrentState.UnitsRef.Get(user);

					// Units that have reached 100% progress leave the form.
					if (units.Progress == 100 && units.Progress != null)
					{
						AppViewModel.Forms.OpenPrevious();
						return;
					}

					if (units.StateMovingBack != null)
					{
						_boostCost = user.Shop.GetInstantUnitReturnPrice(units);
						_unitStateForward = false;
					}
					else if (units.StateMovingForward != null)
					{
						// Forward-moving units get an empty Resources price instead of a shop
						// price.
						_boostCost = new Resources();
						_unitStateForward = true;
					}

					break;
				}
				case State.BoostActionType.EmitterUpgrading:
				{
					if (!CurrentState.ConstructionInfo.GetIsInProgress(user))
					{
						AppViewModel.Forms.OpenPrevious();
						return;
					}
					_boostCost = user.Shop.GetTowerBoostUpgradePrice(CurrentState.LocationRef.Get(user));
					break;
				}
				case State.BoostActionType.FortificationUpgrading:
				{
					if (!CurrentState.ConstructionInfo.GetIsInProgress(user))
					{
						AppViewModel.Forms.OpenPrevious();
						return;
					}
					_boostCost = user.Shop.GetTowerFortificationBoostPrice(user.Locations.GetFortification(CurrentState.LocationRef.Get(user), CurrentState.TowerForiFortificationTypeId));
					break;
				}
				case State.BoostActionType.ExternalBuilding:
				{
					if (!CurrentState.ConstructionInfo.GetIsInProgress(user))
					{
						AppViewModel.Forms.OpenPrevious();
						return;
					}
					_boostCost = user.Shop.GetInstantObjectPrice(BoostTypeId.InstantExternalBuilding, CurrentState.ExternalBuildingId);
					break;
				}
			}

			// A null price counts as free and stops here, so FreeBoostLeftTime is not updated.
			if (_boostCost == null)
			{
				BoostCost.Set(0d);
				FreeBoost.Set(true);
				FreeBoostComing.Set(false);
				return;
			}

			BoostCost.Set((long)_boostCost.GoldMoney);

			if (CurrentState.BoostType != State.BoostActionType.DailyQuest)
			{
				// Any gold price with absolute value below 0.01 counts as free; a free boost
				// cancels the free-boost-coming hint.
				FreeBoost.Set(Math.Abs(_boostCost.GoldMoney) < 0.01);
				if (FreeBoost)
				{
					FreeBoostComing.Set(false);
				}
			}
			else
			{
				FreeBoost.Set(false);
				FreeBoostComing.Set(false);
			}
			// Shows how long until the remaining time falls inside the free-boost window.
			FreeBoostLeftTime.Set(FormatHelper.GetDateTimeString(GetBoostLeftTime(user, CurrentState.ConstructionInfo), DateFormatModes.Full));
		}

		/// <summary>
		/// Time left minus ShopWrapperReadOnly.FreeBoostMinutes; null timing gives zero. With 12
		/// minutes left and a 5-minute window it gives 7 minutes; under the window the result is
		/// negative.
		/// </summary>
		public TimeSpan GetBoostLeftTime(UserReadGuard user, ConstructionViewModelInfo ci)
		{
			var leftTime = ci.GetLeftTime(user);
			if (leftTime == null)
				return TimeSpan.Zero;

			var ans = leftTime.Value - ShopWrapperReadOnly.FreeBoostMinutes;
			return ans;
		}

		/// <summary>
		/// Builds and runs the buy command for the target. Moving units use
		/// ExecuteUnitsReturnBoost. Tower upgrades contribute _boostCost to the location and mark
		/// the form dirty when done. All other kinds run a shop boost command.
		/// </summary>
		private void ExecuteBoostCmd()
		{
			BuyBoostCmd cmd;
			var refreshUnitsRef = true;
			switch (CurrentState.BoostType)
			{
				case State.BoostActionType.Technology:
					cmd = new BuyTechnologyBoostCmd(CurrentState.SoRef);
					break;
				case State.BoostActionType.Building:
					cmd = new BuyBuildingBoostCmd(CurrentState.SoRef);
					break;
				case State.BoostActionType.InventoryItem:
					cmd = new BuyInventoryBoostCmd(CurrentState.SoRef);
					break;
				case State.BoostActionType.TroopsOrder:
					cmd = new BuyTroopsOrderBoostCmd(CurrentState.OrderRef);
					break;
				case State.BoostActionType.TroopsQueue:
					cmd = new BuyTroopsQueueBoostCmd(CurrentState.TroopsGroupId);
					break;
				case State.BoostActionType.DailyQuest:
					cmd = new BuyDailyBoostCmd(CurrentState.QuestStateRef);
					break;
				case State.BoostActionType.Skill:
					cmd = new BuySkillBoostCmd(CurrentState.SkillRef);
					// Skill boosts run without the hide-button and mark-dirty hooks.
					refreshUnitsRef = false;
					break;
				case State.BoostActionType.DragonAbility:
					cmd = new BuyAbilityBoostCmd(CurrentState.AbilityRef);
					break;
				case State.BoostActionType.UnitsMoving:
					ExecuteUnitsReturnBoost();
					return;
				case State.BoostActionType.EmitterUpgrading:
				{
					long locationId;
					// A short read of the user is taken only to turn the location reference into
					// its id.
					using (var user = AppModel.ReadUserOrUseCurrent())
						locationId = CurrentState.LocationRef.Get(user).Id;

					var boostCmd = new ContributeResourcesCmd(locationId, _boostCost, false);
					boostCmd.IfFinished(MarkAsDirty).Execute();
					return;
				}
				case State.BoostActionType.FortificationUpgrading:
				{
					long locationId;
					using (var user = AppModel.ReadUserOrUseCurrent())
						locationId = CurrentState.LocationRef.Get(user).Id;

					var boostCmd = new ContributeFortificationResourcesCmd(locationId, _boostCost, CurrentState.TowerForiFortificationTypeId, false);
					boostCmd.IfFinished(MarkAsDirty).Execute();
					return;
				}
				case State.BoostActionType.ExternalBuilding:
					cmd = new BuyExternalBuildingBoostCmd(CurrentState.ExternalBuildingId, false);
					break;
				default:
					throw new ArgumentOutOfRangeException();
			}

			// The hooks hide the button while the command starts and refresh the form after it
			// finishes.
			if (refreshUnitsRef)
				cmd.IfStarting(cmd1 => HideButton.Set(true)).IfFinished(MarkAsDirty);
			cmd.Execute();
		}

		/// <summary>
		/// Does nothing when there is no unit reference; otherwise buys an instant return with the
		/// same hide and refresh hooks.
		/// </summary>
		private void ExecuteUnitsReturnBoost()
		{
			if (!CurrentState.UnitsRef.IsNull)
			{
				UnitReturnInstantlyCmd boostCmd = new UnitReturnInstantlyCmd(CurrentState.UnitsRef);
				boostCmd.IfStarting(cmd1 => HideButton.Set(true)).IfFinished(MarkAsDirty).Execute();
			}
		}

		#endregion
		#region Delegate impl.

		/// <summary>
		/// Ignored when the app is inactive or no price is known. A free boost runs at once;
		/// otherwise the price goes through the purchase check, which calls ExecuteBoostCmd on
		/// confirmation.
		/// </summary>
		public void OnBoost()
		{
			if (!AppModel.IsActive || _boostCost == null)
				return;

			if (FreeBoost)
			{
				ExecuteBoostCmd();
			}
			else
			{
				MiniBankHelper.ValidatePurchase(new MiniBankHelper.Params
					{
						Price = _boostCost,
						OnOkCallback = ExecuteBoostCmd,
					});
			}
		}

		/// <summary>
		/// Opens the black market on its boosts category so the user can buy more items.
		/// </summary>
		public void OnBuyBoosts()
		{
			AppViewModel.Forms.Open(FormType.BlackMarketForm, new BlackMarketBaseContext.State(Categories.Boosts));
		}

		#endregion
	}
}
