/*
 * Base for wizard popups: a target object, screen position and scale are handed in through the
 * static SetTarget, and subclasses place themselves in HandleTarget. The open popup is tracked in
 * a single static Instance, shared across every subclass because WizardPopup itself is not
 * generic. OnOpened publishes Instance and then handles the target, and OnClosed clears both
 * statics. A coroutine handle and the collider click handler support a delay of MaxTimerDuration
 * seconds before the click handler is enabled again.
 */
namespace Assets.Mobile.Views.Base.Popups
{
    using System.Collections;

    using Assets.Core.ViewModel;
    using Assets.Core.Views.Base.Common;
    using Assets.Mobile.ViewModel.Base.Popups;
    using Assets.Mobile.Views.Base.Controls.Wizard;
    using Assets.Mobile.Views.Base.Controls.Wizard.Clients;

    using UnityEngine;

    public abstract class WizardPopup : Popup<WizardPopupContextStub<WizardStepUIState>>
    {
        #region Поля

        /// <summary>
        /// Seconds waited in DelayCall before the click handler is re-enabled.
        /// </summary>
        protected const int MaxTimerDuration = 5;

        public WizardPopupClickHandler ColliderClickHandler;

        /// <summary>
        /// Handle of the delay coroutine, kept so StopTimerCoroutine can cancel it; it is null when
        /// no delay is tracked.
        /// </summary>
        protected Coroutine _runningCoroutine;

        #endregion

        #region Свойства и индексаторы

        public override PopupType Type
        {
            get
            {
                return PopupType.WizardPopup;
            }
        }

        /// <summary>
        /// Static, so a target set before any popup opens is still there when OnOpened runs
        /// HandleTarget.
        /// </summary>
        protected static GameObject Target { get; private set; }

        protected static WizardPopup Instance { get; private set; }

        public Vector3 Position { get; private set; }

        public float Scale { get; private set; }

        #endregion

        #region Методы

        /// <summary>
        /// Target is always stored, but position and scale are written only when a popup is open;
        /// with no Instance they are dropped, and a later OnOpened sees only the target.
        /// </summary>
        public static void SetTarget(GameObject target, Vector3 position, float scale = 1f)
        {
            Target = target;
            if (Instance == null)
            {
                return;
            }

            Instance.Position = position;
            Instance.Scale = scale;
            Instance.HandleTarget();
        }

        protected abstract void HandleTarget();

        /// <summary>
        /// Instance is assigned before HandleTarget so subclass code that goes through Instance
        /// finds this popup; assistant handling runs after the base open logic.
        /// </summary>
        protected override void OnOpened()
        {
            Instance = this;
            Instance.HandleTarget();

            base.OnOpened();
            Instance.HandleAssistantActivity();
        }

        /// <summary>
        /// Clears both statics before the base close logic, so SetTarget calls after closing no
        /// longer reach this object.
        /// </summary>
        protected override void OnClosed()
        {
            Target = null;
            Instance = null;

            base.OnClosed();
        }

        /// <summary>
        /// Does nothing without a ColliderClickHandler; otherwise it cancels any pending delay.
        /// </summary>
        protected virtual void HandleAssistantActivity()
        {
            if (ColliderClickHandler == null)
            {
                return;
            }

            StopTimerCoroutine();
        }

        /// <summary>
        /// Resetting the field after stopping makes repeated calls harmless no-ops.
        /// </summary>
        protected virtual void StopTimerCoroutine()
        {
            if (_runningCoroutine == null)
            {
                return;
            }

            StopCoroutine(_runningCoroutine);
            _runningCoroutine = null;
        }

        /// <summary>
        /// Waits MaxTimerDuration seconds, then enables the handler only if it is still assigned at
        /// that moment.
        /// </summary>
        protected virtual IEnumerator DelayCall()
        {
            yield return new WaitForSeconds(MaxTimerDuration);
            var handler = ColliderClickHandler;
            if (handler != null)
            {
                handler.enabled = true;
            }
        }

        #endregion
    }
}
