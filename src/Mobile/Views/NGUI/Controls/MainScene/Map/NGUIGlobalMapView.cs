/*
 * Root NGUI view of the global map. It owns the item controllers for sectors, raids, mines,
 * towers, alliance cities and units, plus one scroll controller for the normal map and one for
 * towers mode. BindControllers hands each item controller its part of the context. Whenever either
 * scroll controller moves its virtual origin, every enumerated item controller is forced to
 * refresh. The view also keeps GlobalMapUtils pointed at the current mode's scroll controller, and
 * it shows or hides the go-home button depending on whether home is in view.
 */
using System.Collections.Generic;
using Assets.Core.Model.Gameplay.Map;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Managers;
using Assets.Mobile.Views.Base.Controls.MainScene;
using Assets.Mobile.Views.Base.Controls.MainScene.Map;
using Assets.Mobile.Views.NGUI.Controls.MainScene.AllianceCity;
using Assets.Mobile.Views.NGUI.Controls.MainScene.Map.Units;
using UnityEngine;

namespace Assets.Mobile.Views.NGUI.Controls.MainScene.Map
{
    public class NGUIGlobalMapView : GlobalMapView
    {
        public Sectors.GlobalMapSectorsController Sectors;
        public Raids.GlobalMapRaidLocationsController Raids;
        public Mines.GlobalMapLocationsController Locations;
        public Towers.GlobalMapTowerLocationsController TowerLocations;
        public Base.Controls.MainScene.Map.GlobalMapTowerLocationsAreaController TowerLocationsArea;
        public GlobalMapUnitsController Units;
        public GlobalMapAllianceCityPlacesController AllanceCityPlaces;
        public GlobalMapAllianceCitiesController AllianceCities;
        
        
        public GlobalMapScrollViewController Controller;
        public GlobalMapScrollViewController ControllerTowers;

        public override IGlobalMapScrollViewController SimpleViewController
        {
            get { return Controller; }
        }

        public override IGlobalMapScrollViewController TowersViewController
        {
            get { return ControllerTowers; }
        }


        /// <summary>
        /// TowerLocationsArea is not yielded here, so it is left out of the ForceUpdate pass in
        /// VirtualPositionChanged.
        /// </summary>
        protected override IEnumerable<IGlobalMapItemsController> Controllers
        {
            get
            {
                yield return Sectors;
                yield return Raids;
                yield return Locations;
                yield return TowerLocations;
                yield return AllanceCityPlaces;
                yield return AllianceCities;
                yield return Units;
            }
        }

        protected override void OnAwake()
        {
            base.OnAwake();
            // Item positions are computed relative to the virtual block origin (see
            // GlobalMapUtils.ConvertToRealPositionVirtual), so any shift of that origin requires
            // every item to be repositioned. Both controllers are watched because either one can
            // be active.
            Controller.VirtualPositionChanged += VirtualPositionChanged;
            ControllerTowers.VirtualPositionChanged += VirtualPositionChanged;
        }

        protected override void BindControllers()
        {
            Sectors.Bind(Context.Sectors);
            AllanceCityPlaces.Bind(Context.AllianceCityPlaces);
            Raids.Bind(Context.Raids);
            Locations.Bind(Context.Locations);
            TowerLocations.Bind(Context.TowerLocations);
            AllianceCities.Bind(Context.AllianceCities);

            // This controller takes the whole context rather than one collection, and
            // UnbindControllers unbinds it with that same context.
            TowerLocationsArea.Bind(Context);
            Units.Bind(Context.Units);
        }

        protected override void UnbindControllers()
        {
            TowerLocationsArea.Unbind(Context);
        }

        protected void Update()
        {
            // The go-home button is refreshed every frame, but only while the normal map is being
            // dragged.
            if (Controller.IsViewDragMove)
                UpdateGoHomeButton();
        }


        #region UI Logic
        protected override void UpdateCurrentController()
        {
            // The Virtual conversions in GlobalMapUtils read this value, so items placed after a
            // mode switch use the new controller's origin.
            GlobalMapUtils.Instance.CurrentController = !IsTowersMode ? Controller : ControllerTowers;
        }

        protected override void UpdateGoHomeButton()
        {
            var goHomeButton = MainSceneView.Modules.GoHomeButton;
            if (goHomeButton == null)
                return;
            var controller = !IsTowersMode ? Controller : ControllerTowers;
            var homePos = Context.UserPosition.Value;
            var homeVirtualPos = controller.MapPosToRealPosVirtual(homePos);
            var viewPos = controller.GetViewPosition();
            // The view position is tested with its Y negated.
            viewPos.y = -viewPos.y;
            var isViewContainsHome = controller.IsViewRectContainsPoint(viewPos);

            var visibleRectContainsHome = controller.VisibleRect.Contains(homePos);
            if (IsTowersMode)
            {
                // In towers mode, home also counts as visible when it lies within a distance of 50
                // of the towers controller's current position.
                visibleRectContainsHome = homePos.GetDistance(TowersViewController.CurrentPosition) < 50
                                          || ControllerTowers.VisibleRect.Contains(homePos);
            }

            if (!isViewContainsHome && !visibleRectContainsHome)
            {
                // Y is restored to its original sign for the button unless the map axis is
                // inverted; in that case the negated value is passed.
                if (!GlobalMapUtils.Instance.InvertMapAxisY)
                    viewPos.y = -viewPos.y;

                goHomeButton.UpdateStaticButton(homeVirtualPos, viewPos, AppViewModel.AppView.MapHelper.GetDistanceString(homePos, CurrentController.CurrentPosition));
            }
            else
                goHomeButton.Hide();
        }

        private void VirtualPositionChanged()
        {
            foreach (var controller in Controllers) 
            {
                controller.ForceUpdate();
            }
        }
        #endregion
    }
}
