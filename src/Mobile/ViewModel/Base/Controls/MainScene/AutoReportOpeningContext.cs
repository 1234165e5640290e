/*
 * Opens the battle report form for a newly added battle message. The first Refresh after
 * Initialize is skipped. Later refreshes look at the newest message by Body.Time and open it if it
 * qualifies. A derived class can take over via TryShowBattle or change the level limit.
 * OnAutoReportOpen is raised after a report opens.
 */
using System.Linq;
using Assets.Core.Model;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Messages.Data;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Forms.MailForm;


namespace Assets.Mobile.ViewModel.Base.Controls.MainScene
{
    public class AutoReportOpeningContext : RefreshableContext
    {
        private bool _isFirstRefresh;

        public event System.Action OnAutoReportOpen;

        public AutoReportOpeningContext()
        {
        }


        protected override void Initialize(UserReadGuard user)
        {
            // Set again on every Initialize, so the first Refresh after it is skipped and only
            // later ones can open a report.
            _isFirstRefresh = true;
        }

        protected override void Subscribe(UserReadGuard user)
        {
            Subscriber.Enable(user.Messages.OnMessagesAdded);
        }

        protected override void Refresh(UserReadGuard user)
        {
            if (_isFirstRefresh)
            {
                _isFirstRefresh = false;
                return;
            }

            var firstMessage = user.Messages.Repository.Messages.OrderByDescending(m => m.Body.Time).FirstOrDefault();

            // Skips when the newest message is missing, not a battle result, already read, or
            // already shown in the current battle result form. Also skips when the level check
            // fails, or the attacker id equals the negated user id, for example UserId 42 and
            // attacker -42.
            if (firstMessage == null ||
                !firstMessage.HasBattleResultData ||
                firstMessage.Header.IsRead ||
                CheckIfReportIsOpened(firstMessage.Header.Id) ||
                !CheckIfUserLevelSuitsRange(user) ||
                firstMessage.Body.BattleResult.AttackerUserId == AppModel.UserId * -1)
            {
                return;
            }

            if (TryShowBattle(user, firstMessage))
                return;

            OpenReport(firstMessage.Header.Id);
        }

        /// <summary>
        /// Hook for derived classes. Returning true means the message was handled and the report
        /// form is not opened. The default always returns false.
        /// </summary>
        protected virtual bool TryShowBattle(UserReadGuard user, Message report)
        {
            return false;
        }

        protected virtual bool CheckIfUserLevelSuitsRange(UserReadGuard user)
        {
            // Inclusive: level 20 still qualifies, level 21 does not.
            return user.Experience.Level <= 20;
        }

        private static bool CheckIfReportIsOpened(long reportId)
        {
            // Only the topmost current form is checked. A battle result form for the same message
            // deeper in the stack is not detected.
            var currentState = AppViewModel.Forms.CurrentForm;

            if (currentState == null || currentState.Type != FormType.BattleResultForm)
                return false;

            var battleResultState = currentState.CurrentContextState as BattleResultContext.State;
            return battleResultState != null && battleResultState.MessageId == reportId;
        }

        private void OpenReport(long reportId)
        {
            AppViewModel.Forms.Open(FormType.BattleResultForm,
                    new BattleResultContext.State
                    {
                        MessageId = reportId
                    });

            // Raised only after Open has been called. With no subscribers the null check skips it.
            if (OnAutoReportOpen != null)
                OnAutoReportOpen();
        }
    }
}
