/*
 * Adds a tappable clicker to a building view, used for collecting titanium or uranium and for
 * repairing broken buildings. Each UpdateDetails maps the building type to a ClickerType and
 * decides whether the clicker shows. Only a visible clicker gets its slot kind and icon index
 * refreshed. OnClickClicker later routes on the stored type: resource types collect through the
 * waiting view under an edit guard, and repair types send RepairBuildingCmd.
 * ClickerAnimationTrigger is set false and then true around each action, so every action produces
 * a fresh change to true.
 */
namespace Assets.Mobile.ViewModel.Base.Controls.MainScene.Sector.Buildings
{
	using System;
	using Core.Model;
	using Core.Model.Gameplay;
	using Core.Model.Gameplay.Common;
	using Core.Model.Gameplay.Common.SceneObjectTypes;
	using Core.Model.Gameplay.Common.SceneObjectTypes.Info;
	using Core.Model.Gameplay.Common.SceneObjects;
	using Core.Model.Gameplay.Shop.Commands;
	using Core.ViewModel;
	using Core.ViewModel.Common.Contextes.Core;

	public class SectorBuildingClickerContext : SectorBuildingUpgradeableContext
	{
		/// <summary>
		/// This is recomputed on every UpdateDetails and read later by OnClickClicker, so a click
		/// acts on the type from the last refresh.
		/// </summary>
		private ClickerType _clickerType;
		
		public readonly BoolProperty IsBroken = new BoolProperty();

		public readonly IntProperty ResourceSlotKindId = new IntProperty();

		public readonly StringProperty ClickerTextValue = new StringProperty();
		public readonly BoolProperty ClickerAnimationTrigger = new BoolProperty();
		public readonly BoolProperty ClickerVisibility = new BoolProperty();
		public readonly IntProperty ClickerIconIndex = new IntProperty();

		public SectorBuildingClickerContext()
		{
		}

		protected ClickerType BuildingClickerType
		{
			get
			{
				return this._clickerType;
			}
		}

		protected override void UpdateDetails(UserReadGuard user, SceneObject so)
		{
			base.UpdateDetails(user, so);

			this.IsBroken.Set(so.BuildingInfo.Broken);
			// The animation trigger is reset on every update so that the next action can raise it
			// again.
			this.ClickerAnimationTrigger.Set(false);

			this.SetClickerType(so);
			this.SetClickerVisibility(user, so);

			// A hidden clicker keeps the ResourceSlotKindId and ClickerIconIndex values from its
			// last visible refresh.
			if (!this.ClickerVisibility)
			{
				return;
			}

			this.RefreshProperties(so);
		}

		protected void SetClickerType(SceneObject so)
		{
			this._clickerType = this.GetClickerIconIndex(so);
		}

		protected virtual void SetClickerVisibility(UserReadGuard user, SceneObject so)
		{
			if (this._clickerType == ClickerType.None)
			{
				this.ClickerVisibility.Set(false);
				return;
			}

			bool isClickerVisible = false;

			switch (this._clickerType)
			{
				case ClickerType.ResourceTitanimum:
				case ClickerType.ResourceUranium:
					isClickerVisible = this.GetResourceBuildingsVisible(user, so);
					break;
				case ClickerType.RepairTurrel:
				case ClickerType.RepairRobot:
					// A repair clicker needs a breakable type, a broken instance and no
					// construction in progress. Turret types map to RepairTurrel without checking
					// CanBeBroken, so this check still hides them when their type cannot break.
					isClickerVisible = so.Type.BuildingInfo.CanBeBroken && so.BuildingInfo.Broken && ! so.ConstructionInfo.IsInProgress;
					break;
			}

			this.ClickerVisibility.Set(isClickerVisible);
		}

		protected virtual bool GetResourceBuildingsVisible(UserReadGuard user, SceneObject so)
		{
			// A building without local storage is never treated as collectable.
			if (so == null || so.BuildingInfo.LocalStorage == null)
			{
				return false;
			}

			return user.Sector.CanClickResourceBuilding(so);
		}

		protected virtual void RefreshProperties(SceneObject so)
		{
			this.ResourceSlotKindId.Set(this.GetResourceSlotIntKindId(this._slot.KindId));
			this.ClickerIconIndex.Set((int)this._clickerType);
		}

		protected enum ClickerType
		{
			None = -1, 
			ResourceTitanimum = 0,
			ResourceUranium = 1,
			RepairTurrel = 2,
			RepairRobot = 3
		}

		/// <summary>
		/// Non-buildings map to None. Uranium and titanium buildings map to their resource
		/// clickers, and gun turrets, missile turrets and type 800 map to RepairTurrel. Any other
		/// type maps to RepairRobot when it can be broken, and to None otherwise.
		/// </summary>
		protected virtual ClickerType GetClickerIconIndex(SceneObject so)
		{
			if (!so.IsBuilding)
			{
				return ClickerType.None;
			}

			switch (so.TypeId)
			{
				case BuildingTypeId.BuildingIdUraniumMine:
					return ClickerType.ResourceUranium;
				case BuildingTypeId.BuildingIdTitaniumShaft:
					return ClickerType.ResourceTitanimum;

				case BuildingTypeId.BuildingIdGunTurrets:
				case BuildingTypeId.BuildingIdMissileTurrets:
				case 800:
					return ClickerType.RepairTurrel;
				default:
					if (so.Type.BuildingInfo.CanBeBroken)
					{
						return ClickerType.RepairRobot;
					}
					return ClickerType.None;
			}
		}

		protected override SectorSlotPos GetBuildingOffset(SceneObject so)
		{
			// A broken building is drawn at the broken offsets of its current level's graphics,
			// and a missing axis counts as 0.
			if (!so.BuildingInfo.Broken)
			{
				return base.GetBuildingOffset(so);
			}

			var graphicsLevelInfo = so.Type.GraphicsInfo.GetLevelInfo(so.Level);
			return new SectorSlotPos(
				graphicsLevelInfo.BrokenOffsetX ?? 0,
				graphicsLevelInfo.BrokenOffsetY ?? 0);
		}

		private int GetResourceSlotIntKindId(SlotKindId slotKindId)
		{
			// Slot kinds other than these three fall back to 0, the same index as titanium.
			switch (slotKindId)
			{
				case SlotKindId.ResourceTitanium:
					return 0;
				case SlotKindId.ResourceUranium:
					return 1;
				case SlotKindId.ResourceCredits:
					return 2;
			}

			return 0;
		}

		public void OnClickClicker()
		{
			switch (this._clickerType)
			{
				case ClickerType.None:																			break;
				case ClickerType.ResourceTitanimum:case ClickerType.ResourceUranium:		AppViewModel.WaitingView.DoClickerAction(this.CollectClickerResources);		break;
				case ClickerType.RepairRobot:case ClickerType.RepairTurrel:							this.RepairBuilding();																			break;
			}
		}

		private void CollectClickerResources()
		{
			this.CollectClickerResourcesImpl();
		}

		protected virtual void CollectClickerResourcesImpl()
		{
			// Collection is skipped when there is no tracked building id or building handle. The
			// id check below also drops the click if the handle now resolves to a different
			// building.
			if (!this._buildingId.HasValue || this._building.IsNull)
			{
				return;
			}

			using (var user = AppModel.EditUser())
			{
				var building = this._building.Get(user);

				if (building.Id != this._buildingId.Value)
				{
					return;
				}

				this.ClickerAnimationTrigger.Set(false);

				Resources clickedResources;

				var startedCollect = user.Sector.TryClickResourceBuilding(building, out clickedResources);

				// The gained amount is cast to int for display. For example, a collection yielding
				// 37 units sets the text to "+37" and hides the clicker until the next update.
				if (startedCollect && clickedResources != null && clickedResources.GetAny() != 0)
				{
					this.ClickerTextValue.Set(string.Format("+{0}", (int)clickedResources.GetAny()));
					this.ClickerVisibility.Set(false);
				}
				else if (startedCollect) //if resources are on the building but its storage is full
				{
					this.ClickerTextValue.SetLocalizedValue("forms-sectorResBuildingClicker-storageIsFull");
				}

				// The trigger fires even when no collection started, and then the text keeps its
				// previous value.
				this.ClickerAnimationTrigger.Set(true);
			}
		}

		private void RepairBuilding()
		{
			// The clicker is hidden before the command runs. On cancel or error, MarkAsDirty makes
			// the next update recompute visibility from the model.
			this.ClickerAnimationTrigger.Set(false);
			this.ClickerVisibility.Set(false);
			this.ClickerAnimationTrigger.Set(true);

			new RepairBuildingCmd(this._building)
				.IfCancelledOrError(cmd => this.MarkAsDirty())
				.Execute();
		}
	}
}
