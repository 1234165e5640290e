using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;

namespace Assets.Mobile.ViewModel.Base.Popups
{
    /// <summary>
    /// Help popup of a form: the already localized text it is opened with.
    /// </summary>
    public class FormWizardHelperSimplePopupContext : PopupContext<string>
    {
        public readonly StringProperty Text = new StringProperty();

        protected override void Set()
        {
            Text.Set(CurrentState);
        }
    }
}
