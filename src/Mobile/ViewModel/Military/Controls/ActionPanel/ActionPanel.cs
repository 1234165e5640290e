/*
 * Builds the military action panel: an army summary and the build, research, hero inventory and
 * training rows. The army context makes one item per UnitState. Each item reads its troops from
 * the user's units and troops and sums attack and defence through TroopsParametersHelper. The
 * item's Count property changing marks the parent dirty, so the parent's total is recomputed from
 * the items' TroopsCount. The other contexts specialize base action-panel contexts by choosing
 * item lists, localized names, costs or availability rules.
 */
namespace Assets.Mobile.ViewModel.Military.Controls.ActionPanel
{
	public class MilitaryActionPanelArmyContext : global::Assets.Core.ViewModel.Common.Contextes.RefreshableContext
	{
		public readonly global::Assets.Core.ViewModel.Common.Contextes.Core.StringProperty ArmyCount = new global::Assets.Core.ViewModel.Common.Contextes.Core.StringProperty();

		public readonly global::Assets.Core.ViewModel.Common.Contextes.Core.ContextList<MilitaryActionPanelArmyItemContext> Items =
			new global::Assets.Core.ViewModel.Common.Contextes.Core.ContextList<MilitaryActionPanelArmyItemContext>();

		public MilitaryActionPanelArmyContext()
			: base()
		{
			// Enum.GetValues returns the values sorted by numeric value, so the list holds four
			// items in the order InSector, InBunker, OutsideBase, InTransit. Each item is handed
			// its state through ISettableContext.Set.
			global::Assets.Core.ViewModel.Common.Contextes.Core.ContextListSetterExtensions.@Set(this.Items, ((MilitaryActionPanelArmyItemContext.UnitState[])global::System.Enum.GetValues(typeof(MilitaryActionPanelArmyItemContext.UnitState))));
			foreach (var item in this.Items)
			{
				// The item refreshes itself from model events, but the parent only learns of
				// changes through this hook. Without it ArmyCount would stay at its first computed
				// total.
				item.@OnCountChange += MarkAsDirty;
			}
		}

		protected override void Refresh(global::Assets.Core.Model.Gameplay.UserReadGuard user)
		{
			this.ArmyCount.Set(this.GetItemsCount());
		}

		/// <summary>
		/// Sums TroopsCount across all four items. For example, 120 in sector, 0 in bunker, 30
		/// outside and 5 in transit give 155.
		/// </summary>
		private long GetItemsCount()
		{
			long count = 0;
			foreach (var item in this.Items)
			{
				count += item.TroopsCount;
			}

			return count;
		}
	}
}
namespace Assets.Mobile.ViewModel.Military.Controls.ActionPanel
{
	public class MilitaryActionPanelArmyItemContext : global::Assets.Core.ViewModel.Common.Contextes.RefreshableContext
		, global::Assets.Core.ViewModel.Common.Contextes.ISettableContext<MilitaryActionPanelArmyItemContext.UnitState>
	{
		public readonly global::Assets.Core.ViewModel.Common.Contextes.Core.StringProperty Count = new global::Assets.Core.ViewModel.Common.Contextes.Core.StringProperty();
		public readonly global::Assets.Core.ViewModel.Common.Contextes.Core.StringProperty Attack = new global::Assets.Core.ViewModel.Common.Contextes.Core.StringProperty();
		public readonly global::Assets.Core.ViewModel.Common.Contextes.Core.StringProperty Defence = new global::Assets.Core.ViewModel.Common.Contextes.Core.StringProperty();
		public readonly global::Assets.Core.ViewModel.Common.Contextes.Core.IntProperty StateId = new global::Assets.Core.ViewModel.Common.Contextes.Core.IntProperty();

		public MilitaryActionPanelArmyItemContext()
			: base()
		{
		}

		/// <summary>
		/// Forwards to the Count property's change event instead of keeping a separate event. The
		/// parent is therefore notified exactly when the displayed count string is set to a new
		/// value.
		/// </summary>
		public event global::System.Action OnCountChange
		{
			add { this.Count.OnChange += value; }
			remove { this.Count.OnChange -= value; }
		}

		public long TroopsCount { get; private set; }

		/// <summary>
		/// Stores the state as an int in StateId so it can be bound. GetTroopsInfo and
		/// OnOpenButtonClick cast it back to UnitState.
		/// </summary>
		public void Set(MilitaryActionPanelArmyItemContext.UnitState state)
		{
			this.StateId.@Set((int)state);
			MarkAsDirty();
		}

		/// <summary>
		/// These are the model events whose data the four state queries read: unit lists, positions
		/// and states, home troops, and troop orders. Any of them firing triggers a new Refresh.
		/// </summary>
		protected override void Subscribe(global::Assets.Core.Model.Gameplay.UserReadGuard user)
		{
			this.Subscriber.@Enable(user.Units.OnUnitAdded);
			this.Subscriber.@Enable(user.Units.OnUnitRemoved);
			this.Subscriber.@Enable(user.Units.OnMapPosChanged);
			this.Subscriber.@Enable(user.Units.OnUnitStateChanged);

			this.Subscriber.@Enable(user.Troops.@OnTroopsChanged);
			this.Subscriber.@Enable(user.Troops.Factory.@OnTroopsOrderChanged);
		}

		/// <summary>
		/// TroopsCount is assigned before Count is set. A Count change that reaches the parent
		/// through OnCountChange therefore finds the new value in GetItemsCount. A null result,
		/// such as an unknown state or no troops, shows zero count, attack and defence.
		/// </summary>
		protected override void Refresh(global::Assets.Core.Model.Gameplay.UserReadGuard user)
		{
			var troopsInfo = this.@GetTroopsInfo(user);

			this.TroopsCount = troopsInfo != null ? troopsInfo.@Count : 0;
			// Math.Round on a double rounds halves to even, so 12.5 shows as 12 and 13.5 as 14.
			this.@Attack.Set(troopsInfo != null ? global::System.Math.Round(troopsInfo.@Attack) : .0);
			this.@Defence.Set(troopsInfo != null ? global::System.Math.Round(troopsInfo.@Defence) : .0);
			this.@Count.Set(this.TroopsCount);
		}

		private global::Assets.Mobile.ViewModel.Base.Helpers.TroopsHelpers.TroopsParametersHelper.TroopsInfo GetTroopsInfo(global::Assets.Core.Model.Gameplay.UserReadGuard user)
		{
			// Picks the unit query for this item's state. A StateId outside the four enum values
			// yields null, which Refresh treats as zero troops.
			switch ((MilitaryActionPanelArmyItemContext.UnitState)StateId.@Value)
			{
				case UnitState.@InSector:
					return GetSectorTroopsInfo(user);
				case UnitState.@InBunker:
					return GetBunkerTroopsInfo(user);
				case UnitState.@OutsideBase:
					return GetOutsideTroopsInfo(user);
				case UnitState.@InTransit:
					return GetTransiteTroopsInfo(user);
				default:
					return null;
			}
		}

		/// <summary>
		/// The sector total combines three sources: the user's home troops by type, this account's
		/// troops in bunkers from TroopsFilterHelper, and allied units under a Reinforcement order.
		/// The allied units are passed with isOwnTroops false, so their defence is zeroed.
		/// </summary>
		private static global::Assets.Mobile.ViewModel.Base.Helpers.TroopsHelpers.TroopsParametersHelper.TroopsInfo GetSectorTroopsInfo(global::Assets.Core.Model.Gameplay.UserReadGuard user)
		{
			var troopsInSector = user.Troops.Get().CountByType;
			var thisAccInBunkers = global::Assets.Mobile.ViewModel.Base.Helpers.TroopsHelpers.TroopsFilterHelper.GetFilteredTroops(user, global::Assets.Mobile.ViewModel.Base.Helpers.TroopsHelpers.TroopsFilterCategories.ThisUserInBunker);
			var reinforcements = user.Units.GetUnits(global::Assets.Core.Model.Gameplay.Map.UnitFilterTypeId.Troops, global::Assets.Core.Model.Gameplay.Map.UnitFilterStateId.Any, global::Assets.Core.Model.Gameplay.Map.UnitFilterOwnerId.Ally, global::Assets.Core.Model.Gameplay.Troops.TroopsOrderId.Reinforcement);

			var @return  = new global::Assets.Mobile.ViewModel.Base.Helpers.TroopsHelpers.TroopsParametersHelper.TroopsInfo();
			@return.@Add(GetTroopsInfo(user, troopsInSector));
			@return.@Add(GetTroopsInfo(user, thisAccInBunkers));
			@return.@Add(GetTroopsInfo(user, reinforcements, false));
			return @return;
		}

		private static global::Assets.Mobile.ViewModel.Base.Helpers.TroopsHelpers.TroopsParametersHelper.TroopsInfo GetBunkerTroopsInfo(global::Assets.Core.Model.Gameplay.UserReadGuard user)
		{
			// Only this user's troop units that are in this sector and under a Bunker order.
			var units = user.Units.GetUnits(global::Assets.Core.Model.Gameplay.Map.UnitFilterTypeId.Troops, global::Assets.Core.Model.Gameplay.Map.UnitFilterStateId.InThisSector, global::Assets.Core.Model.Gameplay.Map.UnitFilterOwnerId.ThisUser, global::Assets.Core.Model.Gameplay.Troops.TroopsOrderId.Bunker);
			return GetTroopsInfo(user, units);
		}

		private static global::Assets.Mobile.ViewModel.Base.Helpers.TroopsHelpers.TroopsParametersHelper.TroopsInfo GetTransiteTroopsInfo(global::Assets.Core.Model.Gameplay.UserReadGuard user)
		{
			// Only this user's troop units in the Moving state, whatever their order.
			var units = user.Units.GetUnits(global::Assets.Core.Model.Gameplay.Map.UnitFilterTypeId.Troops, global::Assets.Core.Model.Gameplay.Map.UnitFilterStateId.Moving, global::Assets.Core.Model.Gameplay.Map.UnitFilterOwnerId.ThisUser, global::Assets.Core.Model.Gameplay.Troops.TroopsOrderId.All);
			return GetTroopsInfo(user, units);
		}

		private static global::Assets.Mobile.ViewModel.Base.Helpers.TroopsHelpers.TroopsParametersHelper.TroopsInfo GetOutsideTroopsInfo(global::Assets.Core.Model.Gameplay.UserReadGuard user)
		{
			// Only this user's troop units located in another sector, whatever their order.
			var units = user.Units.GetUnits(global::Assets.Core.Model.Gameplay.Map.UnitFilterTypeId.Troops, global::Assets.Core.Model.Gameplay.Map.UnitFilterStateId.InOtherSector, global::Assets.Core.Model.Gameplay.Map.UnitFilterOwnerId.ThisUser, global::Assets.Core.Model.Gameplay.Troops.TroopsOrderId.All);
			return GetTroopsInfo(user, units);
		}

		/// <summary>
		/// Aggregates per unit rather than merging all units' troops first. Each unit's strategy
		/// bonus is therefore computed from that unit's own composition.
		/// </summary>
		private static global::Assets.Mobile.ViewModel.Base.Helpers.TroopsHelpers.TroopsParametersHelper.TroopsInfo GetTroopsInfo(global::Assets.Core.Model.Gameplay.UserReadGuard user, global::System.Collections.Generic.IEnumerable<global::Assets.Core.Model.Gameplay.Units.Unit> units, bool isOwnTroops = true)
		{
			// Returns null for a null sequence. An empty sequence, or one where every unit is
			// skipped, gives an empty non-null TroopsInfo.
			if (units == null)
			{
				return null;
			}

			var @return = new global::Assets.Mobile.ViewModel.Base.Helpers.TroopsHelpers.TroopsParametersHelper.TroopsInfo();
			foreach (var unit in units)
			{
				// Units without a troops payload add nothing and are skipped rather than failing
				// the whole total.
				if (unit == null ||
					unit.TroopsPayload == null ||
					unit.TroopsPayload.Troops == null)
				{
					continue;
				}

				@return.@Add(GetTroopsInfo(user, unit.TroopsPayload.Troops.CountByType, isOwnTroops));
			}

			return @return;
		}

		/// <summary>
		/// Keys are troop type ids resolved through StaticData, and values are counts. Null or
		/// empty input gives null. Types for which the helper returns no info are skipped.
		/// </summary>
		private static global::Assets.Mobile.ViewModel.Base.Helpers.TroopsHelpers.TroopsParametersHelper.TroopsInfo GetTroopsInfo(global::Assets.Core.Model.Gameplay.UserReadGuard user, global::System.Collections.Generic.Dictionary<int, long> troopsByCount, bool isOwnTroops = true)
		{
			if (global::Assets.Core.Model.Common.Collections.EnumerableUtility.@IsNullOrEmpty(troopsByCount))
			{
				return null;
			}

			var @return = new global::Assets.Mobile.ViewModel.Base.Helpers.TroopsHelpers.TroopsParametersHelper.TroopsInfo();
			foreach (var item in troopsByCount)
			{
				var count = item.Value;
				var troopType = global::Assets.Core.Model.Gameplay.Static.StaticData.@GetObjectType(item.Key);

				var troopsInfo = global::Assets.Mobile.ViewModel.Base.Helpers.TroopsHelpers.TroopsParametersHelper.GetTroopInfo(user, troopType, count, isOwnTroops);
				if (troopsInfo == null)
				{
					continue;
				}

				// The strategy bonus is computed against the whole dictionary, so it can depend on
				// which other types are present alongside this one.
				troopsInfo.@Add(global::Assets.Mobile.ViewModel.Base.Helpers.TroopsHelpers.TroopsParametersHelper.GetStrategyBonus(user, troopType, troopsByCount, count));
				if (!isOwnTroops)
				{
					// Defence is zeroed after the bonus is added, so for allied troops both the
					// base defence and any bonus defence are dropped. Only attack counts.
					troopsInfo.@Defence = 0;
				}

				@return.@Add(troopsInfo);
			}

			return @return;
		}

		public void OnOpenButtonClick()
		{
			global::Assets.Mobile.ViewModel.Base.Forms.CommandCenter.CommandCenterContext.Tab tab;
			// Maps the item's state to a command center tab. Sector and bunker share the
			// TroopsInSector tab. A value outside the enum throws instead of opening a form.
			switch ((MilitaryActionPanelArmyItemContext.UnitState)StateId.@Value)
			{
				case global::Assets.Mobile.ViewModel.Military.Controls.ActionPanel.MilitaryActionPanelArmyItemContext.UnitState.@InSector:
				case global::Assets.Mobile.ViewModel.Military.Controls.ActionPanel.MilitaryActionPanelArmyItemContext.UnitState.@InBunker:
					tab = global::Assets.Mobile.ViewModel.Base.Forms.CommandCenter.CommandCenterContext.Tab.@TroopsInSector;
					break;
				case UnitState.@OutsideBase:
					tab = global::Assets.Mobile.ViewModel.Base.Forms.CommandCenter.CommandCenterContext.Tab.@UnitsAtFront;
					break;
				case UnitState.@InTransit:
					tab = global::Assets.Mobile.ViewModel.Base.Forms.CommandCenter.CommandCenterContext.Tab.@MovingUnits;
					break;
				default:
					throw new global::System.ArgumentOutOfRangeException();
			}

			Assets.Core.ViewModel.AppViewModel.Forms.@Open(global::Assets.Core.ViewModel.FormType.@CommandCenter, new global::Assets.Mobile.ViewModel.Base.Forms.CommandCenter.CommandCenterContext.@State(tab));
		}

		/// <summary>
		/// The numeric values are stored in StateId and also set the item order produced by
		/// Enum.GetValues in the parent.
		/// </summary>
		public enum UnitState : int
		{
			@InSector = 0,
			@InBunker = 1,
			@OutsideBase = 2,
			@InTransit = 3,
		}
	}
}
namespace Assets.Mobile.ViewModel.Military.Controls.ActionPanel
{
	public class MilitaryActionPanelBuildContext : global::Assets.Mobile.ViewModel.Base.Controls.ActionPanel.ActionPanelBuildContext
	{
		public MilitaryActionPanelBuildContext()
			: base()
		{
		}

		protected override void Initialize(global::Assets.Core.Model.Gameplay.UserReadGuard user)
		{
			// Creates one item per entry of user.Workers.Workers, and each item's state is its
			// index (0, 1, …).
			global::Assets.Core.ViewModel.Common.Contextes.Core.ContextListSetterExtensions.@GetSetter(this.Items, global::System.Linq.Enumerable.@Select(user.Workers.Workers, (item, index) => index))
				.@Set<MilitaryActionPanelBuildItemContext>();
		}
	}
}
namespace Assets.Mobile.ViewModel.Military.Controls.ActionPanel
{
	public class MilitaryActionPanelBuildItemContext : global::Assets.Mobile.ViewModel.Base.Controls.ActionPanel.ActionPanelBuildItemContext
	{
		public MilitaryActionPanelBuildItemContext()
			: base()
		{
		}

		/// <summary>
		/// The name depends only on WorkerIndex. Index 0 gets the primary worker key, and any other
		/// index gets the extra-worker key.
		/// </summary>
		protected override string GetWorkerName(global::Assets.Core.Model.Gameplay.Users.WorkerInfo worker)
		{
			return global::Assets.Core.Model.Common.Localization.Localizer.@Instance.@Localize(WorkerIndex.@Value == 0 ? "forms-buildingShop-workers_workerName" : "forms-buildingShop-workers_extraWorkerName");
		}
	}
}
namespace Assets.Mobile.ViewModel.Military.Controls.ActionPanel
{
	public class MilitaryActionPanelHeroContext : global::Assets.Mobile.ViewModel.Base.Controls.ActionPanel.ActionPanelHeroContext
	{
		public MilitaryActionPanelHeroContext()
			: base()
		{
		}

		/// <summary>
		/// Always builds exactly three inventory items, in this order: Powdering with 0, Powdering
		/// with 1, then Upgrading with 0. Each is created as a
		/// MilitaryActionPanelInventoryItemContext.
		/// </summary>
		protected override void SetInventoryItems(global::Assets.Core.Model.Gameplay.UserReadGuard user)
		{
			global::Assets.Core.ViewModel.Common.Contextes.Core.ContextListSetterExtensions.@GetSetter(this.InventoryItems, new[]
			{
				new global::Assets.Mobile.ViewModel.Base.Controls.ActionPanel.ActionPanelInventoryItemContext.@State(global::Assets.Mobile.ViewModel.Base.Controls.ActionPanel.ActionPanelInventoryItemContext.InventoryTypes.@Powdering, 0),
				new global::Assets.Mobile.ViewModel.Base.Controls.ActionPanel.ActionPanelInventoryItemContext.@State(global::Assets.Mobile.ViewModel.Base.Controls.ActionPanel.ActionPanelInventoryItemContext.InventoryTypes.@Powdering, 1),
				new global::Assets.Mobile.ViewModel.Base.Controls.ActionPanel.ActionPanelInventoryItemContext.@State(global::Assets.Mobile.ViewModel.Base.Controls.ActionPanel.ActionPanelInventoryItemContext.InventoryTypes.@Upgrading, 0)
			}).@Set<global::Assets.Mobile.ViewModel.Military.Controls.ActionPanel.MilitaryActionPanelInventoryItemContext>(user);
		}
	}
}
namespace Assets.Mobile.ViewModel.Military.Controls.ActionPanel
{
	public class MilitaryActionPanelInventoryItemContext : global::Assets.Mobile.ViewModel.Base.Controls.ActionPanel.ActionPanelInventoryItemContext
	{
		public readonly global::Assets.Core.ViewModel.Common.Contextes.Core.IntProperty AdditionalWorkerItemsCount = new global::Assets.Core.ViewModel.Common.Contextes.Core.IntProperty();
		public readonly global::Assets.Core.ViewModel.Common.Contextes.Core.BoolProperty ActivatedWorker = new global::Assets.Core.ViewModel.Common.Contextes.Core.BoolProperty();
		public readonly global::Assets.Core.ViewModel.Common.Contextes.Core.StringProperty AdditionalWorkerLeftTime = new global::Assets.Core.ViewModel.Common.Contextes.Core.StringProperty();

		/// <summary>
		/// The only slot index that shows the additional-worker countdown and purchase information.
		/// </summary>
		private const int AvailableDestroyerIndex = 1;

		public MilitaryActionPanelInventoryItemContext()
			: base()
		{
		}

		/// <summary>
		/// Outside the additional slot, or when there are no additional timers, the string is set
		/// to empty. This clears any countdown left from an earlier pass.
		/// </summary>
		protected override void RefreshOnNormalized(global::Assets.Core.Model.Gameplay.UserReadGuard user)
		{
			base.@RefreshOnNormalized(user);

			var leftTime = string.Empty;
			if ((int)Destroyerindex == AvailableDestroyerIndex)
			{
				var timers = user.InventoryDestroyers.@GetAdditional();
				if (!global::Assets.Core.Model.Common.Collections.EnumerableUtility.@IsNullOrEmpty(timers))
				{
					// Uses the first additional timer minus the current server UTC time. A timer
					// already in the past gives a negative span to the formatter.
					leftTime = global::Assets.Core.ViewModel.Common.Misc.FormatHelper.@GetDateTimeString(global::System.Linq.Enumerable.@First(timers) - global::Assets.Core.Model.AppModel.@ServerTime.UtcNow, global::Assets.Core.ViewModel.Common.Misc.DateFormatModes.Short, false, false, false, false);
				}
			}

			this.AdditionalWorkerLeftTime.Set(leftTime);
		}

		/// <summary>
		/// Acts only when InventoryType casts to 1, the item reference resolves to nothing, and
		/// this is slot 1. In every other case the base refresh alone decides the display.
		/// </summary>
		protected override void Refresh(Assets.Core.Model.Gameplay.UserReadGuard user)
		{
			base.Refresh(user);

			var workerContainer = this.@ItemRef.@Get(user);
			if ((int)this.InventoryType != 1
				|| workerContainer != null
				|| (int)this.@Destroyerindex != AvailableDestroyerIndex)
			{
				return;
			}

			var additionalDestroyersCount = user.InventoryDestroyers.@GetAdditional().Count;
			// With slot index 1, any additional destroyer counts as activated. For example, a
			// count of 1 gives 1 >= 1, so the item is marked activated with no purchasable count;
			// a count of 0 falls through to the black market query.
			if (additionalDestroyersCount >= (int)this.Destroyerindex)
			{
				this.AdditionalWorkerItemsCount.Set(0);
				this.ActivatedWorker.Set(true);
				return;
			}

			// When not yet activated, the item shows how many of the additional worker type the
			// black market holds, and is renamed with the destroyer label.
			var itemsCount = AdditionalDestroyerCount(user);
			this.AdditionalWorkerItemsCount.Set(itemsCount);
			this.ActivatedWorker.Set(false);

			this.Name.SetLocalizedValue("controls-actionPanel-destroyerName");
		}

		/// <summary>
		/// Slot 0 defers to the base rule. Slot n needs at least n additional destroyers, so with
		/// one additional destroyer slot 1 is available and slot 2 is not.
		/// </summary>
		public override bool IsAvailable(global::Assets.Core.Model.Gameplay.UserReadGuard user)
		{
			if ((int)this.Destroyerindex == 0)
			{
				return base.IsAvailable(user);
			}

			var additionalDestroyersCount = user.InventoryDestroyers.@GetAdditional().Count;
			return additionalDestroyersCount >= (int)this.Destroyerindex;
		}

		/// <summary>
		/// Resolves the worker type from the user's AdditionalWorkerIds, then asks the black market
		/// how many of that type it has.
		/// </summary>
		private static int AdditionalDestroyerCount(global::Assets.Core.Model.Gameplay.UserReadGuard user)
		{
			var workerType = global::Assets.Mobile.ViewModel.Base.Helpers.ConstructionWorkerHelper.@GetAdditionalWorker(user, user.InventoryDestroyers.AdditionalWorkerIds);
			return user.BlackMarket.GetItemsCount(workerType);
		}

		public void BuyAdditionalWorker()
		{
			BuyAndUseWorker(true);
		}
		/// <summary>
		/// The user guard is disposed when the using block ends, so it is held only for the
		/// duration of the helper call.
		/// </summary>
		private static void BuyAndUseWorker(bool isAdditional)
		{
			using (var user = Assets.Core.Model.AppModel.@ReadUserOrUseCurrent())
			{
				Assets.Mobile.ViewModel.Base.Helpers.ConstructionWorkerHelper.@BuyAndUseWorker(user, new Assets.Mobile.ViewModel.Base.Helpers.ConstructionWorkerHelper.@State(global::Assets.Mobile.ViewModel.Base.Helpers.ConstructionWorkerHelper.@WorkerTypes.@DestroyWorker, isAdditional));
			}
		}
	}
}
namespace Assets.Mobile.ViewModel.Military.Controls.ActionPanel
{
	public class MilitaryActionPanelResearchContext : global::Assets.Mobile.ViewModel.Base.Controls.ActionPanel.ActionPanelResearchContext
	{
		public MilitaryActionPanelResearchContext()
			: base()
		{
		}

		protected override void Initialize(global::Assets.Core.Model.Gameplay.UserReadGuard user)
		{
			global::Assets.Core.ViewModel.Common.Contextes.Core.ContextListSetterExtensions.@GetSetter(this.Items, global::System.Linq.Enumerable.@Select(user.Researchers.Workers, (item, index) => index))
				.@Set<MilitaryActionPanelResearchItemContext>();
		}
	}
}
namespace Assets.Mobile.ViewModel.Military.Controls.ActionPanel
{
	public class MilitaryActionPanelResearchItemContext : global::Assets.Mobile.ViewModel.Base.Controls.ActionPanel.BaseActionPanelResearchItemContext
	{
		public MilitaryActionPanelResearchItemContext()
			: base()
		{
		}

		/// <summary>
		/// A single static list with two entries, both 0, shared by every instance and returned as
		/// is.
		/// </summary>
		private static readonly global::System.Collections.Generic.List<int> ProjectMap = new global::System.Collections.Generic.List<int> { 0, 0 };
		protected override global::System.Collections.Generic.IEnumerable<int> GetProjectMap()
		{
			return ProjectMap;
		}

		protected override string GetWorkerName(global::Assets.Core.Model.Gameplay.Users.WorkerInfo worker)
		{
			return global::Assets.Core.Model.Common.Localization.Localizer.@Instance.@Localize(WorkerIndex.@Value == 0 ? "forms-buildingShop-workers_researcherName" : "forms-buildingShop-workers_extraResearcherName");
		}
	}
}
namespace Assets.Mobile.ViewModel.Military.Controls.ActionPanel
{
	public class MilitaryActionPanelTrainingContext : global::Assets.Mobile.ViewModel.Base.Controls.ActionPanel.ActionPanelTrainingContext
	{
		public MilitaryActionPanelTrainingContext()
			: base(new[]
		{
			global::Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info.TroopsGroupId.@Infantry,
			global::Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info.TroopsGroupId.@Infantry2,
			global::Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info.TroopsGroupId.@Armoured,
			global::Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info.TroopsGroupId.@Artillery,
			global::Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info.TroopsGroupId.@Aerospace
		})
		{
		}

		/// <summary>
		/// One training item per entry of GroupIds. The constructor above supplies the five troop
		/// groups in the listed order.
		/// </summary>
		protected override void SetItems()
		{
			global::Assets.Core.ViewModel.Common.Contextes.Core.ContextListSetterExtensions.@GetSetter(this.Items, GroupIds)
				.@Set<MilitaryActionPanelTrainingItemContext>();
		}
	}
}
namespace Assets.Mobile.ViewModel.Military.Controls.ActionPanel
{
	public class MilitaryActionPanelTrainingItemContext : global::Assets.Mobile.ViewModel.Base.Controls.ActionPanel.ActionPanelTrainingItemContext
	{
		public MilitaryActionPanelTrainingItemContext()
			: base()
		{
		}

		public override void OnBoostButtonClick()
		{
			// With no current order or no current Sot there is nothing to boost, so the click does
			// nothing.
			if (this.@CurrnetOrder.@IsNull
				|| this.@CurrentSot == null)
			{
				return;
			}

			global::Assets.Core.Model.Gameplay.Common.Resources boostCost;
			// The guard is used only to compute the cost and is released before the purchase
			// validation starts.
			using (var user = global::Assets.Core.Model.AppModel.@ReadUserOrUseCurrent())
			{
				boostCost = this.GetBoostCost(user);
			}

			global::Assets.Mobile.ViewModel.Base.Helpers.MiniBankHelper.@ValidatePurchase(new global::Assets.Mobile.ViewModel.Base.Helpers.MiniBankHelper.Params
			{
				Price = boostCost,
				OnOkCallback = new global::Assets.Core.Model.Gameplay.Shop.Commands.BuyTroopsOrderBoostCmd(this.CurrnetOrder, null).@Execute,
			});
		}

		/// <summary>
		/// Military training always boosts with crystals, whatever the user state.
		/// </summary>
		protected override global::Assets.Mobile.ViewModel.Base.Controls.ActionPanel.ActionPanelTrainingItemContext.BoostTypes GetBoostType(global::Assets.Core.Model.Gameplay.UserReadGuard user)
		{
			return global::Assets.Mobile.ViewModel.Base.Controls.ActionPanel.ActionPanelTrainingItemContext.@BoostTypes.@BoostWithCrystals;
		}
	}
}
