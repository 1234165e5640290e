/*
 * Wraps one sector slot and picks which building-info context variant its view binds to. Set
 * stores the slot, then marks the context dirty and resubscribes. Subscribe listens for removal or
 * a type change of the building on the slot, or, while the slot is empty, for a building added
 * there. Refresh works out the needed variant and creates a new inner context only on the first
 * run or when the variant changes, and otherwise reuses it. Subclasses swap in derived contexts
 * through the virtual factory methods.
 */
namespace Assets.Mobile.ViewModel.Base.Controls.MainScene.Sector.Buildings
{
	using Core.Model.Gameplay;
	using Core.Model.Gameplay.Common.SceneObjectTypes;
	using Core.Model.Gameplay.Common.SceneObjectTypes.Info;
	using Core.Model.Gameplay.Common.SceneObjects.Info;
	using Core.Model.Gameplay.Static.Data;
	using Core.ViewModel.Common.Contextes;
	using Core.ViewModel.Common.Contextes.Core;

	public class SectorBuildingContext : RefreshableContext, ISettableContext<SlotInfo>
	{
		public enum SectorBuildingContextType
		{
			Default,
			Leveled,
			Upgradeable,
			WithClicker,
			WithSpecialClicker,
			Custom
		}

		/// <summary>
		/// This stays null until Set is called, and Subscribe and Refresh do nothing while it is
		/// null.
		/// </summary>
		private SlotInfo _slot;

		public readonly VariableContext<SectorBuildingInfoContext> Context = new VariableContext<SectorBuildingInfoContext>(null);

		public SectorBuildingContext()
		{
		}

		/// <summary>
		/// The inner context is created here at once, so the first Refresh reuses it unless the
		/// computed type differs from startType.
		/// </summary>
		public SectorBuildingContext(SectorBuildingContextType startType)
		{
			this.ContextType = startType;
			this.Context.SetValue(this.CreateNewContext());
		}

		public SectorBuildingContextType ContextType { get; private set; }

		public void Set(SlotInfo value)
		{
			// The check uses reference equality, so passing the same slot again neither marks the
			// context dirty nor resubscribes.
			if (this._slot == value)
			{
				return;
			}

			this._slot = value;

			this.MarkAsDirtyAndResubscribe();
		}

		protected sealed override void Subscribe(UserReadGuard user)
		{
			if (this._slot == null)
			{
				return;
			}

			var building = user.Sector.GetBuildingOnSlot(this._slot.Id);

			if (building != null)
			{
				// The id is copied into a local so that the removal filter matches only this
				// building.
				var buildingId = building.Id;
				this.Subscriber.Enable(user.Sector.OnBuildingsRemoved, o => buildingId == o.Id);
				// A type change can alter the needed context variant, so it triggers a refresh.
				this.Subscriber.Enable(building.ConstructionInfo.Constructable.OnTypeChanged);

				return;
			}

			// While the slot is empty, this waits for a building whose graphics slot id matches
			// the slot.
			this.Subscriber.Enable(user.Sector.OnBuildingsAdded, o => this._slot.Id == o.GraphicsInfo.SlotId);
		}

		protected sealed override void Refresh(UserReadGuard user)
		{
			if (this._slot == null)
			{
				return;
			}

			var newContextType = this.GetCurrentNeededContextType(user, this._slot);

			var needInit = this.Context.Value == null;
			var typeChanged = newContextType != this.ContextType;
			var needCreateNew = needInit || typeChanged;

			this.ContextType = newContextType;

			var contextValue = needCreateNew ? this.CreateNewContext() : this.Context.Value;
			// The flag is true only when an existing context is replaced because its type changed.
			// For example, a slot moving from Upgradeable to WithClicker gets a new
			// SectorBuildingClickerContext and Set(slot, true). The first initialisation and a
			// plain refresh both pass false.
			contextValue.Set(this._slot, !needInit && typeChanged);

			this.Context.SetValue(contextValue);
		}

		protected virtual SectorBuildingContextType GetCurrentNeededContextType(UserReadGuard user, SlotInfo slot)
		{
			if (slot == null)
			{
				return SectorBuildingContextType.Default;
			}

			var so = user.Sector.GetBuildingOnSlot(slot.Id);

			if (so == null)
			{
				return SectorBuildingContextType.Default;
			}

			switch (slot.KindId)
			{

				case SlotKindId.Decor:
					return SectorBuildingContextType.Default;
				case SlotKindId.Gate:
					return SectorBuildingContextType.Leveled;
				case SlotKindId.CommandCenter:
				case SlotKindId.Bunker:
				case SlotKindId.ResourceCredits:
				case SlotKindId.Consulate:
				case SlotKindId.Hospital:
					return SectorBuildingContextType.Upgradeable;
				case SlotKindId.ResourceTitanium:
				case SlotKindId.ResourceUranium:
				case SlotKindId.Turrets:
				case SlotKindId.Robots:
					return SectorBuildingContextType.WithClicker;

				// Standard slots are classified by building type id rather than by slot kind.
				case SlotKindId.Standard:
					switch (so.TypeId)
					{
						case 800:
							return SectorBuildingContextType.WithClicker;
						case BuildingTypeId.BuildingIdResearchCenter:
						case BuildingTypeId.BuildingIdIndustrialRadar:
						case BuildingTypeId.BuildingIdSkillPointCenter:
						case 149:
						case BuildingTypeId.BuildingIdLogisticsCenter:
							return SectorBuildingContextType.WithSpecialClicker;
						default:
							return SectorBuildingContextType.Upgradeable;
					}
				default:
					return SectorBuildingContextType.Default;
			}
		}

		/// <summary>
		/// This reads ContextType, so callers must assign it first, as both the constructor and
		/// Refresh do.
		/// </summary>
		protected SectorBuildingInfoContext CreateNewContext()
		{
			switch (this.ContextType)
			{
				case SectorBuildingContextType.WithSpecialClicker:
					return this.GetWithSpecialClickerContext();
				case SectorBuildingContextType.WithClicker:
					return this.GetWithClickerContext();
				case SectorBuildingContextType.Upgradeable:
					return this.GetUpgradeableContext();
				case SectorBuildingContextType.Leveled:
					return this.GetLeveledContext();
				case SectorBuildingContextType.Custom:
					return this.GetCustomContext();
				default:
					return new SectorBuildingInfoContext();
			}
		}

		protected virtual SectorBuildingInfoContext GetWithSpecialClickerContext()
		{
			return new SectorBuildingSpecialClickerContext();
		}

		protected virtual SectorBuildingInfoContext GetWithClickerContext()
		{
			return new SectorBuildingClickerContext();
		}

		protected virtual SectorBuildingInfoContext GetUpgradeableContext()
		{
			return new SectorBuildingUpgradeableContext();
		}

		protected virtual SectorBuildingInfoContext GetLeveledContext()
		{
			return new SectorBuildingLeveledContext();
		}

		/// <summary>
		/// The base mapping never returns Custom, so this variant is reached only through the
		/// constructor or an override.
		/// </summary>
		protected virtual SectorBuildingInfoContext GetCustomContext()
		{
			return new SectorBuildingInfoContext();
		}
	}
}
