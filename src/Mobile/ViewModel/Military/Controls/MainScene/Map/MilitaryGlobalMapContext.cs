/*
 * Military version of the global map view model. It takes the map bounds from each server map
 * response and uses them to reject coordinate jumps that fall outside the map. It keeps only some
 * moving units and toggles the sector teleport panel, opening it only when the player holds a
 * teleport item. It also keeps one shared info panel for a selected moving unit. The unit contexts
 * created by the two factory methods call ShowUnitInfo and HideOtherInfo on this context, so the
 * panel holds at most one unit at a time, and opening the coordinate input also closes it.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Core.Dependencies.Logging;
using Assets.Core.Model;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Map;
using Assets.Core.Model.Gameplay.Troops;
using Assets.Core.Model.Gameplay.Units;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Contextes.States;
using Assets.Core.ViewModel.Common.Misc;
using Assets.Mobile.ViewModel.Base.Controls.MainScene.Map;
using Assets.Mobile.ViewModel.Base.Helpers;
using Assets.Mobile.ViewModel.Military.Popups;

namespace Assets.Mobile.ViewModel.Military.Controls.MainScene.Map
{
	public class MilitaryGlobalMapContext : BaseGlobalMapContext
	{
		public MilitaryGlobalMapContext()
		{
			// Any change of the coordinate-input flag runs OnShowMapPosInput, which hides the unit
			// info panel.
			MapPosInputContext.IsShowMapPosInput.OnChange += OnShowMapPosInput;
		}

		public readonly BoolProperty ShowSectorTeleport = new BoolProperty();
		public readonly MovingUnitInfoContext UnitInfo = new MovingUnitInfoContext();
		public readonly MapRectProperty MapSizeProperty = new MapRectProperty();
		public readonly MapRectProperty MissingRect = new MapRectProperty();
		public readonly BoolProperty ShowExternalSlots = new BoolProperty();
		public readonly IntProperty SelectedBuildingId = new IntProperty();
		public readonly IntProperty SelectedBuildingStatus = new IntProperty();

		/// <summary>
		/// Id of the stored building that a chosen slot deploys; -1 while a new one is placed.
		/// </summary>
		public int ExternalBuildingId { get; private set; }

		protected override void OKHandler(Core.Model.Network.GameServer.WrapperCmd<MapRect, MapOutput> c)
		{
			base.OKHandler(c);
			MapSizeProperty.Set(c.ResultDto.MapSize);
			// MissingRect is only replaced when the response carries one; otherwise it keeps its
			// earlier value.
			if (c.ResultDto.MissingRect != null)
			{
				MissingRect.Set(c.ResultDto.MissingRect);
			}
		}

		protected override void FillUnits(UserReadGuard user)
		{
			List<Unit> unitsSelectedType = user.Units.GetUnits(UnitFilterTypeId.Any, UnitFilterStateId.Moving, UnitFilterOwnerId.Any, TroopsOrderId.All);

			// A unit stays only if it targets a nonzero user and either carries trade or carries
			// troops whose order is not Bunker and whose target is not a raid location. For
			// example, a troop unit on a Bunker order is dropped even though it has a target user.
			IEnumerable<Unit> list = unitsSelectedType.Where(unit => unit.TargetUserId != 0 && ((unit.TroopsPayload!= null && unit.TroopsPayload.Order != TroopsOrderId.Bunker && unit.TargetTypeId!=MapObjectTypeId.RaidLocation) || unit.TradingPayload!=null));

			Units.Set(list);
		}

		protected override void GoToPosition(int x, int y)
		{
			// The rect comes from the last OKHandler response. Coordinates outside it open an
			// alert and do not move the map.
			if (!MapSizeProperty.GetRect().IsInside(x, y))
			{
				AppViewModel.Alerts.Open(PopupType.AlertPopup,
					new AlertPopupContextState()
					{
						Message = Core.Model.Common.Localization.Localizer.Instance.Localize("popups-globalMapAlert-wrongCoordinates"),
						Buttons = DialogResult.Ok,
						IsCancellable = true
					});
			}
			else
			{
				base.GoToPosition(x, y);
			}
		}

		protected override void OnDisabled()
		{
			base.OnDisabled();
			// Disabling the map also closes the teleport panel, so it starts hidden the next time.
			ShowSectorTeleport.Set(false);
		}

		/// <summary>
		/// Shows or hides the external slots of the sector with the building that a slot click
		/// places: its type, its status and, for a stored one, its id.
		/// </summary>
		public override void ChangeExternalSlotsMode(ExternalBuildingParams param)
		{
			SelectedBuildingId.Set(param.TypeId);
			SelectedBuildingStatus.Set(param.Status);
			// Stored as a plain property with no change event, unlike the neighbouring properties.
			ExternalBuildingId = param.Id;
			// Set last, so anything reacting to the flag already sees the new type, status and id.
			ShowExternalSlots.Set(param.Enable);
		}

		public override void ShowTeleport()
		{
			ShowSectorTeleport.Set(true);
		}

		public void OnSectorTeleportClick()
		{
			bool isShowing = ShowSectorTeleport.Value;

			// Only opening the panel needs the item check; closing always goes through.
			if (!isShowing)
			{
				bool haveItem;

				using (var user = AppModel.ReadUser())
				{
					haveItem = TeleportHelper.CheckTeleportItemExistance(user, false);
				}

				if (!haveItem)
				{
					MapPos mapPos;

					MapPosStruct currentPosition = CurrentPosition.Value;
					// The popup gets this method itself and the current map position.
					mapPos = new MapPos(currentPosition.X, CurrentPosition.Value.Y);

					AppViewModel.Popups.Open(PopupType.TeleportationUnavailablePopup,
						new MilitaryTeleportationUnavailablePopupContext.State(
							TeleportInfoType.ItemInfo,
							OnSectorTeleportClick,
							mapPos,
							true));
					return;
				}
			}

			// Reached when closing, or when opening with the item present; flips the panel.
			ShowSectorTeleport.Set(!isShowing);
		}

		public override void ShowUnitInfo(BaseGlobalMapUnitContext context)
		{
			UnitInfo.Show(context);
		}

		public override void HideOtherInfo()
		{
			UnitInfo.Hide();
			// Closes both the unit panel and the teleport panel together.
			ShowSectorTeleport.Set(false);
		}

		private void OnShowMapPosInput()
		{
			UnitInfo.Hide();
		}

		protected override BaseGlobalMapUnitContext CreateMapUnitNoteContext()
		{
			return new MilitaryGlobalMapNoteUnitContext();
		}

		/// <summary>
		/// The base uses this factory for map units; the military unit contexts send their menu
		/// open and close calls back into ShowUnitInfo and HideOtherInfo.
		/// </summary>
		protected override BaseGlobalMapUnitContext CrateMapUnitContext()
		{
			return new MilitaryGlobalMapUnitContext();
		}
	}
}
