/*
 * Serializable pair of a name and an integer value for a wizard animation.
 */
namespace Assets.Mobile.Views.Base.Controls.Wizard
{
    using System;

    [Serializable]
    public class WizardAnimationState
    {
        public string Name;

        public int IntegerValue;
    }
}
