/*
 * Wizard step client that tweens the sector camera straight to TargetObject and anchors the wizard
 * popup. Unlike the slot-based client, it skips SectorView.InitMovingToTarget, so it makes no
 * context move notifications and places no pointer. Move runs the caller's callback after the
 * tween, then repositions the popup. GetClickerObj returns null, so this step has no clicker
 * object.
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
    public class MilitaryWizardStepMoveToObjectClient : WizardStepSectorMoveClient
    {
        public UniversalCamera3D SectorCamera;
        public MilitarySectorView SectorView;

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
            // The popup receives the target, its position and the camera's orthographic size, so
            // it can account for zoom.
            WizardPopup.SetTarget(target, GetPosition(), SectorDragCamera.GetCamera().orthographicSize);
        }

        protected override GameObject GetClickerObj()
        {
            return null;
        }

        protected override void Move(Action callback)
        {
            SectorDragCamera.MoveCameraWithTweener(TargetObject.transform.position, () =>
            {
                callback();
                ProcessPopupPosition();
            }, TweenZoom, TargetZoomValue);
        }            
    }
}
