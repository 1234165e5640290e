/*
 * Turns the sector context's MoveToSlotRequested events into SectorView.InitMovingToTarget calls
 * for the requested slot. Start and OnEnable both try to subscribe, and the _subscribed flag keeps
 * the handler from being added twice. OnDisable removes it.
 */
using System;
using Assets.Core.Views.Base.Common;
using Assets.Mobile.ViewModel.Base.Controls.MainScene.Sector;
using Assets.Mobile.Views.UnityUI.Controls.Sector;
using Assets.Mobile.Views.UnityUI.Controls.Wizard;
using Assets.Mobile.Views.Military.Controls.Sector;
using UnityEngine;

namespace Assets.Mobile.Views.Military.Controls.Wizard
{
    public class MilitarySectorMoveSimpleClient : MonoBehaviour
    {
        public MilitarySectorView SectorView;

        /// <summary>
        /// True while the handler is attached, so the Start and OnEnable calls together add it
        /// once.
        /// </summary>
        private bool _subscribed;

        protected void Start()
        {
            // Start throws if SectorView is unset, because every other method reads it without a
            // check.
            if (SectorView == null)
                throw new InvalidOperationException("MilitarySectorMoveSimpleClient. SectorView required!");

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
            // With no context yet, nothing is attached and the flag stays false, so a later
            // OnEnable can try again.
            if(SectorView.Context == null)
                return;

            if (!_subscribed)
            {
                _subscribed = true;
                SectorView.Context.MoveToSlotRequested += HandleMovingFromContext;
            }
        }

        private void Unsubscribe()
        {
            // The flag is cleared even when the context is missing, so the next Subscribe attaches
            // again.
            _subscribed = false;
            if (SectorView.Context == null)
                return;
            SectorView.Context.MoveToSlotRequested -= HandleMovingFromContext;
        }

        private void HandleMovingFromContext(int slotId)
        {
            SectorView.InitMovingToTarget(slotId);
        }
    }
}
