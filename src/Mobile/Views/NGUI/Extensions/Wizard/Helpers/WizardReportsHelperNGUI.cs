/*
 * Numeric binding that scrolls a layout to the index given by each new value, then tells the
 * wizard to proceed. VirtualLayoutBinding is used when assigned, otherwise
 * VirtualLayoutOnCameraBinding. One frame later it makes an explicit call for the active wizard
 * step.
 */
using System.Collections;

using Assets.Core.Views.Base.Common.Bindings.Geometry;
using Assets.Core.Views.Base.Common.Misc;
using Assets.Mobile.Views.Base.Controls.Wizard;
using Assets.Mobile.Views.NGUI.Extensions.Bindings.UI;

using UnityEngine;

namespace Assets.Mobile.Views.NGUI.Extensions.Wizard.Helpers
{
    public class WizardReportsHelperNGUI : NumericBinding
    {
        public VirtualLayoutBinding VirtualLayoutBinding;
        public VirtualLayoutOnCameraBinding VirtualLayoutOnCameraBinding;
        
        protected override void ApplyNewValue(double val)
        {
            if (VirtualLayoutBinding != null)
            {
                // The cast truncates, so 2.9 selects index 2.
                VirtualLayoutBinding.UpdatePositionExternaly((int)val);
            }
            else if (VirtualLayoutOnCameraBinding != null)
            {
                VirtualLayoutOnCameraBinding.SelectedIndex((int)val);
            }
                        

            StartCoroutine(MakeCallWithDelay());
        }

        private IEnumerator MakeCallWithDelay()
        {
            // Resumes on the next frame, so the wizard call comes after this frame's layout
            // update.
            yield return null;
            SingletonBehavior<WizardManager>.Instance.MakeExplicitCall(SingletonBehavior<WizardManager>.Instance.ActiveWizardStepId);
        }
    }
}
