/*
 * Sets SkipNotifications on a NotificationBaseView to match whether the wizard assistant is shown,
 * and updates it whenever WizardManager reports a change in its active steps.
 */
using Assets.Core;
using Assets.Core.Views.Base.Common.Misc.PropertyAttributes;
using Assets.Mobile.Views.Base.Controls.MainScene.Notifications;
using Assets.Mobile.Views.Base.Controls.Wizard;
using Assets.Mobile.Views.Base.Controls.Wizard.Clients;
using UnityEngine;

namespace Assets.Mobile.Views.NGUI.Controls.Wizard
{
    public class BlockNotificationsWizardClient : WizardClient
    {
        public NotificationBaseView Target;

        /// <summary>
        /// Falls back to a NotificationBaseView on the same GameObject when none is assigned in the
        /// inspector.
        /// </summary>
        protected void Awake()
        {
            if (!Target)
                Target = GetComponent<NotificationBaseView>();
        }

        /// <summary>
        /// Subscribe and Unsubscribe add and remove the same handler on the WizardManager
        /// singleton.
        /// </summary>
        protected override sealed void Subscribe()
        {
            WizardManager.Instance.ActiveWizardStepsChanged += WizardChanged;
        }

        protected override sealed void Unsubscribe()
        {
            WizardManager.Instance.ActiveWizardStepsChanged -= WizardChanged;
        }

        protected override sealed void WizardChanged()
        {
            var manager = WizardManager.Instance;
            var result = manager.IsWizardAssistantShown;

            if (Target)
                Target.SkipNotifications = result;
        }
    }
}
