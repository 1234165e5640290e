/*
 * Stormfall sector building context that decides which context type a slot's building view needs.
 * For a dragon building on a standard slot it switches to a custom dragon context.
 * GetCurrentNeededContextType returns Default when there is no slot or no building on it, and
 * Custom for a dragon building on a standard slot. Every other case is left to the base class.
 * GetCustomContext supplies the dragon building context.
 */
using Assets.Core.Model.Gameplay.Common.SceneObjects;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Gameplay.Static.Data;
using Assets.Core.Model.Gameplay.Users;
using Assets.Core.Model.Network.GameServer;
using Assets.Core.ViewModel.Common;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Navigation;
using Assets.Mobile.ViewModel.Base;
using Assets.Mobile.ViewModel.Base.Controls.MainScene;
using Assets.Mobile.ViewModel.Base.Controls.MainScene.Sector;
using Assets.Mobile.ViewModel.Base.Controls.MainScene.Sector.Buildings;
using Assets.Mobile.ViewModel.Base.Forms;
using Assets.Mobile.ViewModel.Base.Popups;
using Assets.Mobile.ViewModel.Nords.Controls.MainScene.Sector;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Users.Commands;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Navigation;
using Assets.Mobile.ViewModel.Base;
using Assets.Mobile.ViewModel.Base.Controls.MainScene;
using Assets.Mobile.ViewModel.Base.Controls.MainScene.Sector;
using Assets.Mobile.ViewModel.Base.Controls.MainScene.Sector.Buildings;
using Assets.Mobile.ViewModel.Base.Forms;
using Assets.Mobile.ViewModel.Base.Popups;
using Assets.Mobile.ViewModel.Nords.Controls.MainScene.Sector;

namespace Assets.Mobile.ViewModel.Stormfall.Controls.MainScene.Sector.Buildings
{
	public class StormfallSectorBuildingContext : SectorBuildingContext
	{
		public StormfallSectorBuildingContext()
		{
		}

		/// <summary>
		/// Passes the starting context type on to the base class.
		/// </summary>
		public StormfallSectorBuildingContext(SectorBuildingContextType startType)
			: base(startType)
		{
		}

		protected override SectorBuildingContextType GetCurrentNeededContextType(UserReadGuard user, SlotInfo slot)
		{
			// A null slot returns Default without reading the user's sector.
			if (slot == null)
			{
				return SectorBuildingContextType.Default;
			}
			SceneObject building = user.Sector.GetBuildingOnSlot(slot.Id);
			// An empty slot also returns Default, and the base decision is never consulted.
			if (building == null)
			{
				return SectorBuildingContextType.Default;
			}
			// A dragon building on a non-standard slot falls through to the base decision.
			if (slot.KindId == Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info.SlotKindId.Standard)
			{
				switch (building.TypeId)
				{
					case BuildingTypeId.BuildingIdDragon:
						return SectorBuildingContextType.Custom;
				}
			}
			return base.GetCurrentNeededContextType(user, slot);
		}

		protected override SectorBuildingInfoContext GetCustomContext()
		{
			// Creates a new dragon context on every call.
			return new SectorBuildingDragonContext();
		}
	}
}
