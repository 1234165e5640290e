/*
 * Toggle that holds one boolean; Set returns the context so calls can be chained, and OnSwitch
 * flips the value.
 */
namespace Assets.Mobile.ViewModel.Base.Controls
{
    using Assets.Core.ViewModel.Common.Contextes;
    using Assets.Core.ViewModel.Common.Contextes.Core;

    public class SwitchButtonContext : SimpleContext
    {
        public readonly BoolProperty IsOn = new BoolProperty();

        public SwitchButtonContext Set(bool isOn)
        {
            IsOn.Set(isOn);

            return this;
        }

        public void OnSwitch()
        {
            // Negates the current state read from the property and stores the result.
            IsOn.Set(!IsOn);
        }
    }
}
