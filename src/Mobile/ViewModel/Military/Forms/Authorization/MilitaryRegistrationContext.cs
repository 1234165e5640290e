/*
 * Registration form view model that adds a toggle for an info panel and overrides SetDescription
 * with an empty body.
 */
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Forms.Authorization;

namespace Assets.Mobile.ViewModel.Military.Forms.Authorization
{
    public class MilitaryRegistrationContext : RegistrationContext
    {
        public readonly BoolProperty IsInfoOpened = new BoolProperty();

        public MilitaryRegistrationContext()
        {
        }

        public void OnShowInfoClick()
        {
            // Each call flips the panel between open and closed.
            IsInfoOpened.Set(!IsInfoOpened);
        }

        protected override void SetDescription()
        {
        }
    }
}
