/*
 * Turns an ask-question event into popups. The text question and the account selection are checked
 * separately, so an event carrying both kinds of data opens both popups, and an event carrying
 * neither opens nothing.
 */
using Assets.Core.Model.Gameplay.Login;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes.States;
using Assets.Core.ViewModel.Common.Navigation;
using Assets.Mobile.ViewModel.Base.Popups;

namespace Assets.Mobile.Views.Base
{
    public class AskQuestionPopupManager : BaseAskQuestionPopupManager
    {
        protected override void OnAskQuestion(GlobalEventAskQuestion globalEvent)
        {
            AskText(globalEvent);
            AskAccount(globalEvent);
        }

        private static void AskText(GlobalEventAskQuestion globalEvent)
        {
            if (globalEvent.Params.TextData == null)
                return;
            // The text popup reports the selected option straight back through the event's result
            // callback.
            var state = new AuthQuestionContext.State
            {
                QuestionParams = globalEvent.Params,
                OnOptionSelected = globalEvent.ResultCallback
            };
            AppViewModel.Popups.Open(PopupType.AuthQuestionPopup, state);
        }

        private static void AskAccount(GlobalEventAskQuestion globalEvent)
        {
            if (globalEvent.Params.SelectAccountData == null)
                return;
            // The account popup's two-argument selection callback is narrowed to the event's
            // one-argument result callback, dropping the second value. Errors go to the event's
            // error callback.
            var state = new AccountSelectionContextState
            {
                QuestionParams = globalEvent.Params,
                ClusterId = globalEvent.Params.SelectAccountData.ClusterId,
                OnOptionSelected = (option, b) => globalEvent.ResultCallback(option),
                OnErrorCallback = globalEvent.ErrorCallback
            };
            AppViewModel.Popups.Open(PopupType.AccountSelectionPopup, state);
        }
    }
}
