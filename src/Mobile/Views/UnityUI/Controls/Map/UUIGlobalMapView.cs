/*
 * Top-level global map view that owns two scroll controllers, one for the plain map and one for
 * towers mode, plus the item controllers drawn on them. On awake it registers the camera provider
 * and initialises both controllers' cameras. Binding connects each item controller to its list in
 * the context. UpdateGoHomeButton shows or hides the button that returns to the user's position,
 * depending on how far the active controller's view has moved from it.
 */
using System;
using System.Collections.Generic;
using Assets.Core.Model.Gameplay.Map;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.Views.Base.Common;
using Assets.Core.Views.Base.Common.Map;
using Assets.Core.Views.Base.Common.Misc;
using Assets.Core.Views.UnityUI.Common.Camera;
using Assets.Core.Views.UnityUI.Common.Cameras;
using Assets.Mobile.ViewModel.Base.Controls.MainScene.Map;
using Assets.Mobile.Views.Base.Controls.MainScene;
using Assets.Mobile.Views.Base.Controls.MainScene.Map;
using Assets.Mobile.Views.UnityUI.Controls.Map.Units;

using UnityEngine;

namespace Assets.Mobile.Views.UnityUI.Controls.Map
{
    public class UUIGlobalMapView : GlobalMapView
    {
        public UUIGlobalMapSectorsController Sectors;
        public UUIGlobalMapTowerLocationsController TowerMapTowers;
        public UUIGlobalMapTowerLocationsController GlobalMapTowers;
        public UUIGlobalMapAllianceCitiesController AllianceCities;
        public UUIGlobalMapAllianceCitiesController TowerMapAllianceCities;
        public UUIGlobalMapLocationsController Locations;
        public UUIGlobalMapUnitsController Units;
        public UUIGlobalMapUnitsController OtherUnits;
        public GlobalMapTowerLocationsAreaController TowerLocationsArea;

        public UUIScrollMapController Controller;
        public UUIScrollMapController ControllerTowers;
        public UniversalCameraProvider CameraProvider;

        /// <summary>
        /// Thresholds compared against GetDistance between the user's position and the active
        /// controller's current map position, one per mode.
        /// </summary>
        public int GlobalMapGoHomeButtonShowDistance;
        public int TowersModeGoHomeButtonShowDistance;

        public override IGlobalMapScrollViewController SimpleViewController
		{
			get
			{
				return Controller; 
			}
		}

        public override IGlobalMapScrollViewController TowersViewController
		{ 
			get
			{
				return ControllerTowers;
			} 
		}

		/// <summary>
		/// Lists the eight item controllers. TowerLocationsArea is not among them; it is bound and
		/// unbound directly in BindControllers and UnbindControllers.
		/// </summary>
		protected override IEnumerable<IGlobalMapItemsController> Controllers
		{ 
			get
			{ 
				yield return Sectors;
				yield return TowerMapTowers;
                yield return GlobalMapTowers;
                yield return Locations;
                yield return AllianceCities;
                yield return TowerMapAllianceCities;
				yield return Units;
				yield return OtherUnits;
			} 
		}

		protected override void OnAwake()
		{
			UUIGlobalCameraProvider.SetMapCameraProvider(CameraProvider);

			// Both cameras are initialised before base.OnAwake, so they are ready when the base
			// startup code runs.
			Controller.Init();
			ControllerTowers.Init();

			base.OnAwake();
		}

        protected override void BindControllers()
        {
			Sectors.Bind(Context.Sectors);
			Locations.Bind(Context.Locations);
			// Tower locations and alliance cities are each shown by two controllers, one per map,
			// bound to the same context list.
			TowerMapTowers.Bind(Context.TowerLocations);
			GlobalMapTowers.Bind(Context.TowerLocations);
			AllianceCities.Bind(Context.AllianceCities);
			TowerMapAllianceCities.Bind(Context.AllianceCities);
		    TowerLocationsArea.Bind(Context);
		    Units.Bind(Context.Units);	
		    OtherUnits.Bind(Context.OtherUnits);
        }

	    protected override void UnbindControllers()
	    {
		    TowerLocationsArea.Unbind(Context);
	    }

	    protected override void UpdateGoHomeButton()
	    {
	        var goHomeButton = MainSceneView.Modules.GoHomeButton;
	        if (goHomeButton == null) return;

            // Towers mode reads ControllerTowers and the plain map reads Controller; the user's
            // world point is computed at that controller's scale.
            var controller = IsTowersMode ? ControllerTowers : Controller;

            var userPos = Context.UserPosition.Value;

            var pointByUserPos = GlobalMapHelper.MapPosToRealPos(userPos, controller.Scale);
            bool isShow = false;
            var distance = 0d;
	        if (IsTowersMode)
	        {
	            distance = userPos.GetDistance(controller.CurrentPosition);
	            // In towers mode the button also shows when the user is outside the currently
	            // visible rect, even if closer than the threshold.
	            isShow = distance >= TowersModeGoHomeButtonShowDistance ||
	                     !controller.CurrentRect.Contains(userPos);
	        }
	        else if (controller != null)
	        {
                var currentPosition = controller.CurrentPosition;
                distance = userPos.GetDistance(currentPosition);
                // With a threshold of 10, a distance of 12 shows the button and a distance of 9
                // hides it.
                isShow = distance >= GlobalMapGoHomeButtonShowDistance;
	        }

			if (isShow)
			{
				var rotationPoint = controller.ViewCamera.RotationPoint;
				goHomeButton.UpdateStaticButton(
					pointByUserPos,
					rotationPoint.localPosition,
                    AppViewModel.AppView.MapHelper.GetDistanceString(distance),
					rotationPoint.localEulerAngles.y
				);
			}
			else
			{
				goHomeButton.Hide();
			}
		}
	}
}
