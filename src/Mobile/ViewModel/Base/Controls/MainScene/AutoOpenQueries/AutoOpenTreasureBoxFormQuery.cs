/*
 * Auto-opens the treasure box form at priority 4. It is suppressed by a showing global message
 * when promos yield to messages, or in the sign-in, quest and event cases in TryOpenForm.
 */
using Assets.Core.Model;
using Assets.Core.Model.Gameplay;
using Assets.Core.ViewModel;
using Assets.Mobile.ViewModel.Base.Forms.Questinfo;

namespace Assets.Mobile.ViewModel.Base.Controls.MainScene.AutoOpenQueries
{
    public class AutoOpenTreasureBoxFormQuery : AutoOpenFormQuery
    {
        private readonly bool _notShow;

        public AutoOpenTreasureBoxFormQuery() : base(FormType.TreasureBoxForm, 4)
        {
            using (var user = AppModel.ReadUserOrUseCurrent())
            {
                if (AppModel.Settings.Features.GlobalMessageShowMode.DisablePromoIfMessageExist)
                    _notShow = user.Messages.GetShowingMessage() != null;
            }
        }

        protected override bool TryOpenForm(UserReadGuard user)
        {
            if (_notShow)
                return false;

            // Opens only when Treasure is present without GiftDiscount, or GiftDiscount is present
            // on the first sign-in today. For example, Treasure present and GiftDiscount null
            // means the last clause is false, so the form can open.
            if (user.Stats.LastSignInTimePrev == null ||
                (QuestsHelper.CheckOpenedIntroQuests(user) && !QuestsHelper.CheckOpenedFluentQuestQuests(user)) ||
                ((user.GlobalEvents.Treasure == null || user.GlobalEvents.GiftDiscount != null) &&
                 (user.GlobalEvents.GiftDiscount == null || !user.Stats.IsFirstSignInToday)))
            {
                return false;
            }

            AppViewModel.Forms.Open(FormType.TreasureBoxForm);

            return true;
        }
    }
}
