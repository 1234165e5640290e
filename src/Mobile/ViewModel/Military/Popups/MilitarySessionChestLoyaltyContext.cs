/*
 * Lists a session chest's reward as trophy items once the chest is ready to open.
 */
using Assets.Core.Model.Gameplay;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Controls.TrophyItems;
using Assets.Mobile.ViewModel.Base.Forms.Questinfo;
using Assets.Mobile.ViewModel.Base.Popups;

namespace Assets.Mobile.ViewModel.Military.Popups
{
    public class MilitarySessionChestLoyaltyContext : SessionChestLoyaltyContext
    {
        public readonly BoolProperty AllowClose = new BoolProperty(false);

        public readonly ContextList<TrophyItemSessionLoyaltyContext> Gifts = new ContextList<TrophyItemSessionLoyaltyContext>();

        protected override void SetPrize(UserReadGuard user)
        {
            var chestPrize = user.SessionChest.AvailableChestReward;
            var timeToOpen = user.SessionChest.NextChestFinishTime;
            var now = user.Normalization.Time;

            // Gifts are filled only when a reward exists and its finish time is not after the
            // normalized current time. With NextChestFinishTime 10 and Time 9 nothing changes, and
            // Gifts keeps its previous list.
            if (chestPrize == null)
                return;

            if (timeToOpen > now)
                return;

            var trophies = TrophiesHelper.GetTrophyItemContexts(user, chestPrize);
            Gifts.Set(user, trophies);
        }
    }
}
