using Assets.Core.Views.Base.Common;
using Assets.Mobile.ViewModel.Base.Controls.MainScene.Sector;
using Assets.Mobile.Views.Base.Controls.Wizard.Clients;
using Assets.Mobile.Views.Base.Popups;
using Assets.Mobile.Views.Stormfall.MainScene.Sector;
using Assets.Mobile.Views.Stormfall.MainScene.Sector.Building;
using System;
using UnityEngine;

namespace Assets.Mobile.Views.Stormfall.Controls.Wizard.Clients
{
    /// <summary>
    /// Wizard step client that points at the building in slot SlotId and follows camera moves made
    /// by the SectorView.
    /// </summary>
    public class SFWizardStepSectorMoveClient : WizardStepSectorMoveClient
    {
        public SectorView SectorView;
        public int SlotId;

        protected override IDraggableCamera SectorDragCamera
        {
            get { return SectorView.DragCamera; }
        }

        protected override SectorContext Context
        {
            get { return SectorView.Context; }
        }

        protected void Awake()
        {
            if (SectorView == null)
            {
                throw new InvalidOperationException("WizardStepSectorMoveClient. SectorView required!");
            }
        }

        protected override void SubscribeDrag()
        {
            SectorView.OnMovingFinished += HandleExternalMoving;
        }

        protected override void UnsubscribeDrag()
        {
            SectorView.OnMovingFinished -= HandleExternalMoving;
        }

        protected override GameObject GetClickerObj()
        {
            // The clicker is looked up as a sibling of the target, under the target's parent.
            var clicker = GetChildByName(TargetObject.transform.parent, "Clicker");
            return clicker == null ? null : clicker.gameObject;
        }

        protected override void OnMove()
        {
            // The target is found again by slot id on every move, so it follows whichever building
            // view currently sits in that slot. If none is found, the old target is kept.
            var building = SectorView.Sector.GetView(v => v.BaseContext.Context.Value.Slot.Value.SlotId == SlotId);
            if (building != null)
            {
                TargetObject = building.gameObject;
            }
        }

        protected override void SetTarget()
        {
            // Passes the camera's orthographic size so the popup can scale its pointer to the
            // current zoom.
            WizardPopup.SetTarget(TargetObject, GetPosition(), SectorDragCamera.GetCamera().orthographicSize);
        }        
    }
}
