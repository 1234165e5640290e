/*
 * Wizard step client that moves the sector view to a building view and anchors the wizard popup on
 * it. The building comes from the virtual targetView, which defaults to TargetView and can be
 * overridden, as MilitarySectorMultiMoveClient does. Move goes through
 * SectorView.InitMovingToTarget, so the context's move notifications fire. A building pointer is
 * placed only when the target is not the clicker. The popup is positioned in viewport coordinates.
 */
using System;
using Assets.Core.Views.UnityUI.Common.Camera;
using Assets.Mobile.ViewModel.Base.Controls.MainScene.Sector;
using Assets.Mobile.Views.UnityUI.Controls.Sector;
using Assets.Mobile.Views.UnityUI.Controls.Wizard;
using Assets.Core.Views.Base.Common;
using Assets.Mobile.Views.Base.Popups;
using UnityEngine;
using Assets.Mobile.Views.Military.Controls.Sector;
using Assets.Mobile.Views.Base.Controls.Wizard.Clients;

namespace Assets.Mobile.Views.Military.Controls.Wizard
{
    public class MilitaryWizardStepSectorMoveClient : WizardStepSectorMoveClient
    {
        public UniversalCamera3D SectorCamera;
        public MilitarySectorView SectorView;
        public UUISectorBuildingView TargetView;
        public int SlotId;

        /// <summary>
        /// Subclasses override this to choose the building. target, position and clicker lookups
        /// all follow it.
        /// </summary>
        protected virtual UUISectorBuildingView targetView
        {
            get { return TargetView; }
        }
        protected override GameObject target
        {
            get { return targetView.gameObject; }
        }
        protected override IDraggableCamera SectorDragCamera
        {
            get { return SectorCamera; }
        }
        protected override SectorContext Context
        {
            get { return SectorView.Context; }
        }

        protected override void SetTarget()
        {
            WizardPopup.SetTarget(target, GetPosition(), SectorDragCamera.GetCamera().orthographicSize);
        }

        protected override Vector3 GetPosition()
        {
            // Viewport coordinates run from 0 to 1 across the camera's view. A building at the
            // screen centre gives (0.5, 0.5), and the depth component is dropped to 0.
            var pos = SectorCamera.GetCamera().WorldToViewportPoint(target.transform.position);
            return new Vector3(pos.x, pos.y);
        }

        protected override GameObject GetClickerObj()
        {
            // The clicker is looked up by the name "Clicker" under the target's parent; null means
            // none was found.
            var clicker = GetChildByName(target.transform.parent, "Clicker");
            return clicker == null ? null : clicker.gameObject;
        }

        protected override void Move(Action callback)
        {
            SectorView.InitMovingToTarget(targetView, () =>
            {
                callback();
                ProcessPopupPosition();
            },!TargetIsClicker, TweenZoom, TargetZoomValue);
        }

        protected override void ProcessPopupPosition()
        {
            // The popup is re-anchored only for non-clicker targets. Otherwise it keeps its
            // position.
            if (!TargetIsClicker)
                SetTarget();
        }
    }
}
