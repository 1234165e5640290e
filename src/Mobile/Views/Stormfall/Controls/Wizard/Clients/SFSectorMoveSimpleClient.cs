using Assets.Mobile.ViewModel.Base.Controls.MainScene.Sector;
using Assets.Mobile.ViewModel.Stormfall.Controls.MainScene.Sector;
using Assets.Mobile.Views.Stormfall.MainScene.Sector;
using System;
using UnityEngine;

namespace Assets.Mobile.Views.Stormfall.Controls.Wizard.Clients
{
    /// <summary>
    /// Forwards the sector context's move-to-position requests to the SectorView while this
    /// component is enabled.
    /// </summary>
    public class SFSectorMoveSimpleClient : MonoBehaviour
    {
        public SectorView SectorView;
        private bool _contextSet;
        private bool _subscribed;

        protected void Awake()
        {
            if (SectorView == null)
            {
                throw new InvalidOperationException("WizardStepSectorMoveClient. SectorView required!");
            }

            // Awake also subscribes, in case the context already exists at that point. _subscribed
            // stops a second subscription from OnEnable.
            Subscribe();
        }

        protected void OnEnable()
        {
            Subscribe();
        }

        protected void OnDisable()
        {
            Unsubscribe();
        }

        private void Subscribe()
        {
            // With no context yet, nothing is subscribed and the flag stays false, so a later
            // enable tries again.
            if (SectorView.Context == null)
            {
                return;
            }

            if (!_contextSet)
            {
                _contextSet = true;
            }

            if (!_subscribed)
            {
                _subscribed = true;
                SectorView.Context.OnMoveToPosition += HandleMovingFromContext;
            }
        }

        private void Unsubscribe()
        {
            // The flag is cleared even when the context is missing, so the next enable subscribes
            // again.
            _subscribed = false;
            if (SectorView.Context == null)
            {
                return;
            }

            SectorView.Context.OnMoveToPosition -= HandleMovingFromContext;
        }

        private void HandleMovingFromContext(SectorSlotPos slotPos, int slotId)
        {
            SectorView.InitMovingToTarget(slotPos, slotId);
        }
    }
}
