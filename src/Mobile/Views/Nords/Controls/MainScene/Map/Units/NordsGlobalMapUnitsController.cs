/*
 * Adds two things to the units controller. It relays activation of tower, mine and raid location
 * views as UpdatedLocation, carrying the view and its entity id. It also works out where on a
 * target a unit's route ends. Bind and Unbind use all three location controllers without null
 * checks, so each one must be assigned.
 */
using System;
using Assets.Core.Model.Gameplay.Map;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Controls.MainScene.Map;
using Assets.Mobile.Views.Base.Controls.MainScene.Map;
using Assets.Mobile.Views.NGUI.Controls.MainScene.Map;
using Assets.Mobile.Views.NGUI.Controls.MainScene.Map.Mines;
using Assets.Mobile.Views.NGUI.Controls.MainScene.Map.Raids;
using Assets.Mobile.Views.NGUI.Controls.MainScene.Map.Towers;
using Assets.Mobile.Views.NGUI.Controls.MainScene.Map.Units;
using UnityEngine;

namespace Assets.Mobile.Views.Nords.Controls.MainScene.Map.Units
{
    public class NordsGlobalMapUnitsController : GlobalMapUnitsController
    {
        /// <summary>
        /// Unit views compare the id raised here with their converted target id to find and follow
        /// their target view.
        /// </summary>
        public event Action<GlobalMapItemBaseView, long> UpdatedLocation;
        public GlobalMapRaidLocationsController RaidLocationsController;
        public GlobalMapLocationsController MineLocationsController;
        public GlobalMapTowerLocationsController TowerLocationsController;

        

        public override void Bind(ObservableSetBase<BaseGlobalMapUnitContext> collection)
        {
            base.Bind(collection);
            TowerLocationsController.ActivatedView += OnActivatedViewTowerLocation;
            MineLocationsController.ActivatedView += OnActivatedViewLocation;
            RaidLocationsController.ActivatedView += OnActivatedViewRaidLocation;
        }

        public override void Unbind()
        {
            base.Unbind();
            TowerLocationsController.ActivatedView -= OnActivatedViewTowerLocation;
            MineLocationsController.ActivatedView -= OnActivatedViewLocation;
            RaidLocationsController.ActivatedView -= OnActivatedViewRaidLocation;
        }

        /// <summary>
        /// A tower always gives half a cell upward (a CellSize of 100 gives (0, 50)). Mine and raid
        /// locations give the local position of the holder of the view whose entity id equals id.
        /// City and user targets use the sector offset, and any other type throws.
        /// </summary>
        public Vector2? GetLocationOffset(MapPosStruct pos, BaseGlobalMapUnitContext.MapTargetType type, long id)
        {
            GlobalMapItemBaseView view;
            switch (type)
            {
                case BaseGlobalMapUnitContext.MapTargetType.Tower:
                    return new Vector2(0f, GlobalMapUtils.CellSize * 0.5f); // any tower
                case BaseGlobalMapUnitContext.MapTargetType.Location:
                    view = MineLocationsController.FindView(i => i.MapId.EntityId == id);
                    break;
                case BaseGlobalMapUnitContext.MapTargetType.RaidLocation:
                    view = RaidLocationsController.FindView(i => i.MapId.EntityId == id);
                    break;
                case BaseGlobalMapUnitContext.MapTargetType.AllianceCity:
                case BaseGlobalMapUnitContext.MapTargetType.OtherUser:
                case BaseGlobalMapUnitContext.MapTargetType.You:
                    return GlobalMapUtils.GetSectorOffset(pos);
                default:
                    throw new ArgumentOutOfRangeException();
            }
            // Null when no view matches or it has no holder; the unit view then uses a zero
            // offset.
            if (!(view && view.Holder)) return null;
            var localPosition = view.Holder.transform.localPosition;
            return new Vector2(localPosition.x, localPosition.y);
        }

        /// <summary>
        /// The null check covers the case where no unit view has subscribed.
        /// </summary>
        private void OnActivatedViewLocation(GlobalMapLocationView view)
        {
            if(UpdatedLocation != null)
                UpdatedLocation(view, view.Context.MapId.EntityId);
        }

        private void OnActivatedViewRaidLocation(GlobalMapRaidLocationView view)
        {
            if (UpdatedLocation != null)
                UpdatedLocation(view, view.Context.MapId.EntityId);
        }

        private void OnActivatedViewTowerLocation(GlobalMapTowerLocationView view)
        {
            if (UpdatedLocation != null)
                UpdatedLocation(view, view.Context.MapId.EntityId);
        }
    }
}
