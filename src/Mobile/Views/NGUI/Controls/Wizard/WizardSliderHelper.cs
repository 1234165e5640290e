/*
 * When its wizard step runs, pushes ValueToSet into the assigned NguiSliderBinding. Nothing
 * happens if no slider is assigned.
 */
using System;
using Assets.Core;
using Assets.Core.Views.Base.Common.Misc.PropertyAttributes;
using Assets.Mobile.Views.Base.Controls.Wizard.Clients;
using Assets.Mobile.Views.NGUI.Extensions.Bindings.UI;

namespace Assets.Mobile.Views.NGUI.Controls.Wizard
{
    public class WizardSliderHelper : WizardStepClient 
    {
        public NguiSliderBinding Slider;

        public int ValueToSet;

        protected override void RunImplementation(Action callback)
        {
            if (Slider)
                Slider.SetNewValue(ValueToSet);
        }
    }
}
