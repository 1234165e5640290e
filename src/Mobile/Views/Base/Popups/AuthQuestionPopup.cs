/*
 * Modal popup over AuthQuestionContext; it reports PopupType.AuthQuestionPopup and inherits every
 * other behaviour from the Popup base.
 */
using Assets.Core.Views.Base.Common;
using Assets.Mobile.ViewModel.Base.Popups;

namespace Assets.Mobile.Views.Base.Popups
{
    using ViewModel = Assets.Core.ViewModel;

    public class AuthQuestionPopup : Popup<AuthQuestionContext>
    {
		public override ViewModel.PopupType Type { get { return ViewModel.PopupType.AuthQuestionPopup; } }

        public override bool IsModal { get { return true; } }
    }
}
