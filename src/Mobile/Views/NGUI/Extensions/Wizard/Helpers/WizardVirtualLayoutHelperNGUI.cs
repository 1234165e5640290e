/*
 * Wizard step client that scrolls a VirtualLayoutBinding to the offset stored for the active step
 * index. One frame later it makes an explicit call for the active wizard step.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using Assets.Core.Views.Base.Common.Misc;
using Assets.Mobile.Views.Base.Controls.Wizard;
using Assets.Mobile.Views.Base.Controls.Wizard.Clients;
using Assets.Mobile.Views.NGUI.Extensions.Bindings.UI;

namespace Assets.Mobile.Views.NGUI.Extensions.Wizard.Helpers
{
    public class WizardVirtualLayoutHelperNGUI : WizardStepClient
    {
        public VirtualLayoutBinding VirtualLayoutBinding;
        public List<int> Offsets;

        protected override void RunImplementation(Action callback)
        {
            // With three offsets, step index 3 or higher returns without scrolling or calling the
            // wizard.
            if (ActiveStepIndex >= Offsets.Count)
            {
                return;
            }
      
            StartCoroutine(MakeCallWithDelay());
        }
        private IEnumerator MakeCallWithDelay()
        {
            // Waits one frame before scrolling and notifying the wizard.
            yield return null;
            VirtualLayoutBinding.UpdatePositionExternaly(Offsets[ActiveStepIndex]);
            SingletonBehavior<WizardManager>.Instance.MakeExplicitCall(SingletonBehavior<WizardManager>.Instance.ActiveWizardStepId);
        }
    }
}
