/*
 * Auto-opens the aggressive pack form for the first deposit quest, priority 3. It skips the form
 * when a global message is showing and promos are set to yield to messages, or in the cases listed
 * in TryOpenForm.
 */
using Assets.Core.Model;
using Assets.Core.Model.Gameplay;
using Assets.Core.ViewModel;
using Assets.Mobile.ViewModel.Base.Forms.AggressivePackItems;
using Assets.Mobile.ViewModel.Base.Forms.Questinfo;

namespace Assets.Mobile.ViewModel.Base.Controls.MainScene.AutoOpenQueries
{
    public class AutoOpenAgressivePackFormQuery : AutoOpenFormQuery
    {
        private readonly bool _notShow;

        public AutoOpenAgressivePackFormQuery() : base(FormType.AggressivePackItemsForm, 3)
        {
            using (var user = AppModel.ReadUserOrUseCurrent())
            {
                // Decided once, at construction. When the setting is off, _notShow stays false.
                if (AppModel.Settings.Features.GlobalMessageShowMode.DisablePromoIfMessageExist)
                    _notShow = user.Messages.GetShowingMessage() != null;
            }
        }

        protected override bool TryOpenForm(UserReadGuard user)
        {
            if (_notShow)
                return false;

            if (!AppModel.Settings.Features.AggressivePacks.Enabled)
                return false;

            // The last two clauses are exactly the event states in which the treasure box query
            // would open. They also skip when LastSignInTimePrev is null, or when intro quests are
            // open without the fluent quest.
            if (user.Stats.LastSignInTimePrev == null ||
                (QuestsHelper.CheckOpenedIntroQuests(user) && !QuestsHelper.CheckOpenedFluentQuestQuests(user)) ||
                (user.GlobalEvents.Treasure != null && user.GlobalEvents.GiftDiscount == null) ||
                (user.GlobalEvents.GiftDiscount != null && user.Stats.IsFirstSignInToday))
                return false;

            var state = user.Quests.GetFirstDepositState();

            // Without a first deposit quest state there is nothing to offer, so the query fails
            // and the queue moves on.
            if (state == null)
                return false;

            AppViewModel.Forms.Open(Type,
                new AggressivePackFormContext.State
                {
                    QuestStateRef = UserRef.Make(user, state),
                    ShowBackButton = false
                });

            return true;
        }
    }
}
