/*
 * Abstract global map view that owns two scroll controllers, one for simple mode and one for
 * towers mode. It keeps positions and rects in sync both ways between those controllers and the
 * shared map context. On awake it registers itself as MainSceneView.Modules.Map. A guard flag
 * keeps positions copied from a controller into the context from being pushed straight back.
 * GlobalMapBusy is true while a command runs or any item controller is activating. Gentle
 * disabling turns off the map camera and disables the context.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.Core.Model.Gameplay.Map;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.Views.Base.Common;
using Assets.Mobile.ViewModel.Base.Controls;
using Assets.Mobile.ViewModel.Base.Controls.MainScene.Map;
using Assets.Mobile.ViewModel.Base.Managers;
using Assets.Mobile.Views.Base.Controls.MainScene.Map;
using UnityEngine;
using Assets.Mobile.Views.Base.Controls;

namespace Assets.Mobile.Views.Base.Controls.MainScene
{
    public abstract class GlobalMapView : GlobalMapBaseView, IGentlyDisabler, IGlobalMapView
    {
        public GameObject MapCameraObject;

        public bool GentlyDisabled { get; private set; }

        protected bool IsTowersMode
        {
            get
            {
                if (Context == null)
                {
                    return false;
                }
                return Context.GlobalMapMode.Value == BaseGlobalMapContext.GlobalMapStates.Towers;
            }
        }

        /// <summary>
        /// Derived classes provide the item controllers whose IsActivationRunning feeds
        /// GlobalMapBusy and which are unbound in Unbind.
        /// </summary>
        protected virtual IEnumerable<IGlobalMapItemsController> Controllers
        {
            get
            {
                yield return null;
            }
        }

        /// <summary>
        /// Checked again on every read, so it follows the current GlobalMapMode.
        /// </summary>
        protected IGlobalMapScrollViewController CurrentController
        {
            get
            {
                return IsTowersMode ? TowersViewController : SimpleViewController;
            }
        }

        /// <summary>
        /// True while a controller position is being copied into the context, so
        /// CurrentPositionOnChange does not write it back to the controller.
        /// </summary>
        private bool _ignorePosChanges;

        protected abstract void BindControllers();

        protected abstract void UnbindControllers();

        protected virtual void UpdateCurrentController()
        {
            
        }

        protected abstract void UpdateGoHomeButton();

        public abstract IGlobalMapScrollViewController SimpleViewController { get; }
        public abstract IGlobalMapScrollViewController TowersViewController { get; }

        public Transform GetTransform()
        {
            return transform;
        }

        public void EnableGently()
        {
            ChangeGentlyState(true);
        }

        public void DisableGently()
        {
            ChangeGentlyState(false);
        }

        /// <summary>
        /// Example: DisableGently while not gently disabled passes the check, marks the view gently
        /// disabled, turns off the camera object and disables the context. A second call then
        /// returns early. An inactive object changes nothing.
        /// </summary>
        private void ChangeGentlyState(bool makeActive)
        {
            if (!gameObject.activeSelf || makeActive != GentlyDisabled)
            {
                return;
            }
            GentlyDisabled = !makeActive;
            MapCameraObject.SetActive(makeActive);
            if (makeActive)
            {
                Context.Enable();
            }
            else
            {
                Context.Disable();
            }
        }

        /// <summary>
        /// Runs from the sealed Awake, before Bind, and subscribes to both controllers and every
        /// item controller.
        /// </summary>
        protected override void OnAwake()
        {
            MainSceneView.Modules.Map = this;
            if (SimpleViewController != null)
            {
                SimpleViewController.MapRectChanged += ControllerOnMapRectChanged;
                SimpleViewController.PositionChanged += ControllerOnPositionChanged;
            }
            if (TowersViewController != null)
            {
                TowersViewController.MapRectChanged += ControllerTowersOnMapRectChanged;
                TowersViewController.PositionChanged += ControllerTowersOnPositionChanged;
            }
            foreach (var itemView in Controllers)
            {
                itemView.IsActivationRunning.OnChange += ActivityRunningPropertyChanged;
            }
        }

        protected override void OnDestroyed()
        {
            MainSceneView.Modules.Map = null;
        }

        /// <summary>
        /// The current controller's rect goes to the context first. OnModeChanged at the end then
        /// applies the context position to the active controller right away.
        /// </summary>
        protected override void Bind()
        {
            if (Context == null)
            {
                return;
            }
            Context.SetRect(CurrentController.CurrentRect);
            UpdateCurrentController();
            Context.CurrentPosition.OnChange += CurrentPositionOnChange;
            Context.CurrentTowersPosition.OnChange += CurrentPositionOnChange;
            Context.GlobalMapMode.OnChange += OnModeChanged;
            Context.CommandExecuting.OnChange += ActivityRunningPropertyChanged;
            BindControllers();
            OnModeChanged();
        }

        protected override void Unbind()
        {
            if (Context == null)
            {
                return;
            }
            Context.CurrentPosition.OnChange -= CurrentPositionOnChange;
            Context.CurrentTowersPosition.OnChange -= CurrentPositionOnChange;
            Context.GlobalMapMode.OnChange -= OnModeChanged;
            Context.CommandExecuting.OnChange -= ActivityRunningPropertyChanged;
            // The context is cleared only after the position and mode handlers have been removed.
            Context.Clear();
            foreach (var itemView in Controllers)
            {
                itemView.Unbind();
            }
            UnbindControllers();
        }

        private void OnModeChanged()
        {
            CurrentPositionOnChange();
            UpdateCurrentController();
        }

        private void ControllerOnPositionChanged()
        {
            NormalizePosition(false);
        }

        private void ControllerTowersOnPositionChanged()
{
    NormalizePosition(true);
}

/// <summary>
/// The guard flag covers only the Set call. The go-home button is updated afterwards in every case.
/// </summary>
private void NormalizePosition(bool isTower)
{
    if (Context == null)
    {
        return;
    }
    _ignorePosChanges = true;
    if (isTower)
    {
        Context.CurrentTowersPosition.Set(TowersViewController.CurrentPosition);
    }
    else
    {
        Context.CurrentPosition.Set(SimpleViewController.CurrentPosition);
    }
    _ignorePosChanges = false;
    UpdateGoHomeButton();
}

private void ControllerOnMapRectChanged()
{
    if (Context == null)
    {
        return;
    }
    Context.CurrentRect.Set(SimpleViewController.CurrentRect);
}

private void ControllerTowersOnMapRectChanged()
{
    if (Context == null)
    {
        return;
    }
    Context.CurrentTowersRect.Set(TowersViewController.CurrentRect);
}

/// <summary>
/// Waits one frame so the controller has applied the new position before its visible rect and the
/// go-home button are refreshed.
/// </summary>
private IEnumerator UpdateGoHomeButtonOnNextFrame()
{
    yield return null;
    if (Context == null)
    {
        yield break;
    }
    CurrentController.RefreshVisibleRectForced();
    UpdateGoHomeButton();
}

/// <summary>
/// The simple view's camera movement is stopped in either mode. The context position for the active
/// mode is then copied into its controller.
/// </summary>
private void CurrentPositionOnChange()
{
    if (_ignorePosChanges)
    {
        return;
    }
    SimpleViewController.View.StopMoveCamera();
    if (IsTowersMode)
    {
            TowersViewController.CurrentPosition = Context.CurrentTowersPosition;
        }
    else
    {
            SimpleViewController.CurrentPosition = Context.CurrentPosition;
    }
    StartCoroutine(UpdateGoHomeButtonOnNextFrame());
}

private void ActivityRunningPropertyChanged()
{
    // The map counts as busy while a command is executing or while any item controller is running
    // an activation.
    Context.GlobalMapBusy.Set(Context.CommandExecuting || Controllers.Any(c => c.IsActivationRunning));
}
}
}
