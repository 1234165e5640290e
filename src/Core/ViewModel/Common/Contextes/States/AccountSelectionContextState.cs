using System;
using Assets.Core.Model.Gameplay.Login;

namespace Assets.Core.ViewModel.Common.Contextes.States
{
    /// <summary>
    /// The server's question offering accounts of a cluster. OnOptionSelected gets the chosen
    /// option and whether the profile may be shown.
    /// </summary>
    public class AccountSelectionContextState
    {
        public AskQuestionParams QuestionParams;
        public int ClusterId;
        public bool ShowIncognitoMode;
        public bool IncognitoModeEnabled;
        public Action<QuestionOption, bool> OnOptionSelected;
        public Action OnErrorCallback;
    }
}
