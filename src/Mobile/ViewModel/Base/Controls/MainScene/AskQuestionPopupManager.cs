/*
 * Answers a global ask-question event by opening the matching popups. It opens an auth question
 * popup when the params carry text data, and an account selection popup when they carry account
 * selection data. The two checks run independently, so an event with both kinds of data opens two
 * popups and one with neither opens none.
 */
using Assets.Core.Model.Gameplay.Login;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Navigation;
using Assets.Mobile.ViewModel.Base.Popups;

namespace Assets.Mobile.ViewModel.Base.Controls.MainScene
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
            {
                return;
            }
            
            var state = new AuthQuestionContext.State
            {
                QuestionParams = globalEvent.Params,
                OnOptionSelected = globalEvent.ResultCallback,
            };
            AppViewModel.Popups.Open(PopupType.AuthQuestionPopup, state);
        }

        private static void AskAccount(GlobalEventAskQuestion globalEvent)
        {
            if (globalEvent.Params.SelectAccountData == null)
            {
                return;
            }

            var state = new Core.ViewModel.Common.Contextes.States.AccountSelectionContextState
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
