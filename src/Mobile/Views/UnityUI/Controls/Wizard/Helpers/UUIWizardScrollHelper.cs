/*
 * Cancels the active wizard once the user has moved a view far enough during selected steps.
 * Events come from a ScrollRect, a drag camera, or both, subscribed in OnEnable and removed in
 * OnDisable. Each event becomes a vertical offset, and its absolute value is added to a running
 * total. When a wizard is active, the total exceeds Threshold, and the active step is in
 * RunOnSteps, the total resets to zero and the wizard is cancelled.
 */
using System;
using System.Collections.Generic;
using Assets.Core.Views.Base.Common.Misc;
using Assets.Mobile.Views.Base.Controls.Wizard;
using static Assets.Mobile.Views.Base.Controls.Wizard.WizardEnumsHelpers;
using Assets.Core.Views.UnityUI.Common.Cameras;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Mobile.Views.UnityUI.Controls.Wizard.Helpers
{
    public class UUIWizardScrollHelper : MonoBehaviour
    {
        public ScrollRect ScrollRect;
        public UUIDragCamera Camera;

        [WizardStepIdAsInt]
        public List<int> RunOnSteps;
        public float Threshold = 100;

        /// <summary>
        /// Reset only when a wizard is cancelled, so movement before a wizard starts or across
        /// disable and enable still counts.
        /// </summary>
        private float _totalOffset;

        private float _lastVerticalPosition;

        protected void Awake()
        {
            if (ScrollRect == null && Camera == null)
            {
                // Without either source the component could never react, so it fails at Awake.
                throw new Exception("WizardScrollHelper. Missing event source.");
            }
        }

        protected void OnEnable()
        {
            if (ScrollRect != null)
            {
                // Baseline for the first delta, so enabling mid-scroll does not count the current
                // position as movement.
                _lastVerticalPosition = ScrollRect.verticalNormalizedPosition;
                ScrollRect.onValueChanged.AddListener(HandleScroll);
            }

            if (Camera != null)
            {
                Camera.OnMoveEvent += HandleDrag;
            }
        }

        protected void OnDisable()
        {
            if (ScrollRect != null)
            {
                ScrollRect.onValueChanged.RemoveListener(HandleScroll);
            }

            if (Camera != null)
            {
                Camera.OnMoveEvent -= HandleDrag;
            }
        }

        private void HandleDrag(Vector2 offset)
        {
            ProcessOffset(offset);
        }

        /// <summary>
        /// The Vector3 converts implicitly to Vector2, dropping z.
        /// </summary>
        private void HandleDrag(Vector3 offset)
        {
            ProcessOffset(offset);
        }

        private void HandleScroll(Vector2 normalizedPosition)
        {
            var delta = normalizedPosition.y - _lastVerticalPosition;
            _lastVerticalPosition = normalizedPosition.y;
            var viewport = ScrollRect.viewport != null ? ScrollRect.viewport : (RectTransform)ScrollRect.transform;
            // Converts a normalized delta into distance: e.g. delta 0.1 with content height 1100
            // and viewport height 100 gives an offset of 100.
            ProcessOffset(new Vector2(0, delta * (ScrollRect.content.rect.height - viewport.rect.height)));
        }

        private void ProcessOffset(Vector2 offset)
        {
            // Only vertical movement counts, and since it is absolute, scrolling back and forth
            // keeps adding up.
            _totalOffset += Math.Abs(offset.y);

            if (WizardManager.Instance.HasActiveWizard
                && _totalOffset > Threshold
                && RunOnSteps.Contains(WizardManager.Instance.ActiveWizardStepId))
            {
                _totalOffset = 0;
                WizardManager.Instance.CancelWizard();
            }
        }
    }
}
