/*
 * Performs form and popup actions for a wizard step. When the step runs, it either acts at once
 * or, if a Collider is set, enables the collider and waits for OnClick. Each action first fires an
 * optional external command and advances the wizard. It then looks up the action list for the
 * active step by its position in RunOnSteps and runs it. A list holds the action type first,
 * followed by any form or popup type it needs.
 */
using System;
using System.Collections.Generic;
using Assets.Core.Dependencies.Logging;
using Assets.Core.ViewModel;
using Assets.Core.Views.Base.Common.Bindings.Core;
using UnityEngine;

namespace Assets.Mobile.Views.Base.Controls.Wizard.Clients
{
    public class WizardPopupActionElement : WizardStepClient
    {
        /// <summary>
        /// When set, every action invokes this command and then explicitly advances the active
        /// wizard step.
        /// </summary>
        public CommandBinding ExternalCallback;
        /// <summary>
        /// Indexed by ActiveStepIndex, so entry i holds the actions for step RunOnSteps[i].
        /// </summary>
        public List<ActionDescription> Actions;
        public Collider Collider;

        protected void OnClick()
        {
            DoAction();
            if (Collider != null)
            {
                // Disabling the collider allows only one click per step run; RunImplementation
                // turns it back on.
                Collider.enabled = false;
            }
        }

        protected override void RunImplementation(Action callback)
        {
            if (Collider != null)
            {
                Collider.enabled = true;
            }
            else
            {
                DoAction();
            }
        }

        private void DoAction()
        {
            // Runs before the guard below, so the external command fires even when this step has
            // no actions.
            HandleExternalCallback();

            // A negative index means the active step is not in RunOnSteps, and a disabled
            // component performs no actions.
            if (Actions.Count > 0 && ActiveStepIndex >= 0 && isActiveAndEnabled)
            {
                var anActions = Actions[ActiveStepIndex].Actions;

                if (anActions == null || anActions.Count == 0)
                {
                    return;
                }
                Do(Actions[ActiveStepIndex].Actions);
            }
        }

        protected virtual void HandleExternalCallback()
        {
            if (ExternalCallback != null)
            {
                ExternalCallback.InvokeCommand();
                WizardManager.Instance.MakeExplicitCall(WizardManager.Instance.ActiveWizardStepId);
            }
        }

        /// <summary>
        /// values[0] is a WizardPopupActionTypes value; OpenForm, OpenPopup and ClosePopup also
        /// need a type id in values[1]. Example: [OpenForm, (int)FormType.QuestsForm] opens that
        /// form.
        /// </summary>
        private static void Do(List<int> values)
        {
            var objId = values[0];
            switch (objId)
            {
                case (int)WizardPopupActionTypes.OpenForm:
                {
                    FormType formType;
                    if (!TryGetFormType(values, 1, out formType))
                    {
                        // A missing id or None leaves the action undone.
                        return;
                    }
                    AppViewModel.Forms.Open(formType);
                    break;
                }
                case (int)WizardPopupActionTypes.CloseForm:
                    AppViewModel.Forms.Close();
                    break;

                case (int)WizardPopupActionTypes.OpenPopup:
                {
                    PopupType formType;
                    if (!TryGetPopupType(values, 1, out formType))
                    {
                        return;
                    }
                    AppViewModel.Popups.Open(formType);
                    break;
                }
                case (int)WizardPopupActionTypes.ClosePopup:
                {
                    PopupType formType;
                    if (!TryGetPopupType(values, 1, out formType))
                    {
                        return;
                    }
                    AppViewModel.Popups.Close(formType);
                    break;
                }
                case (int)WizardPopupActionTypes.CloseAllPopups:
                    AppViewModel.Popups.CloseAllPopups();
                    break;
                case (int)WizardPopupActionTypes.OpenFormPrevious:
                    AppViewModel.Forms.OpenPrevious();
                    break;
                // Unknown action types are ignored.
                default:
                    break;
            }
        }

        private static bool TryGetFormType(List<int> list, int index, out FormType formType)
        {
            // Reports false when there is no entry at index or when the entry is None, so callers
            // never open FormType.None.
            formType = FormType.None;

            if (index >= list.Count)
            {
                return false;
            }

            formType = (FormType) list[index];

            if (formType == FormType.None)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Same rule as TryGetFormType, applied to popup types.
        /// </summary>
        private static bool TryGetPopupType(List<int> list, int index, out PopupType formType)
        {
            formType = PopupType.None;
            if (index >= list.Count)
            {
                return false;
            }

            formType = (PopupType) list[index];

            if (formType == PopupType.None)
            {
                return false;
            }
            return true;
        }

        [Serializable]
        public class ActionDescription
        {
            public List<int> Actions;
        }
    }
}
