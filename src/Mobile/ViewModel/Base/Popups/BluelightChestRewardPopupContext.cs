/*
 * Shows what a bluelight bonus item contains and its crystal value, looked up from static black
 * market data by the item id in the state. Refresh leaves the view untouched when the item, its
 * bonus data or its prize is missing; the only action is closing.
 */
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Shop.BlackMarket.Commands;
using Assets.Core.Model.Gameplay.Shop.BlackMarket.Data;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Controls.TrophyItems;
using Assets.Mobile.ViewModel.Base.Forms.BlackMarket;
using Assets.Mobile.ViewModel.Base.Forms.Questinfo;

namespace Assets.Mobile.ViewModel.Base.Popups
{
    public class BluelightChestRewardPopupContext : PopupContextRefreshable<BluelightChestRewardPopupContext.State>
    {
        #region Fields to view

        public readonly Collection<TrophyItemRegularContext> Content = new Collection<TrophyItemRegularContext>();
        public readonly BoolProperty OpenReward = new BoolProperty();
        public readonly StringProperty TotalValue = new StringProperty();

        #endregion
        #region Setup

        protected override void Refresh(UserReadGuard user)
        {
            var data = StaticData.Current.BlackMarketData.GetType(CurrentState.BlackMarketItemId);
            if (data == null || data.BluelightBonusData == null || data.BluelightBonusData.Prize == null) return;
            // TotalValue takes the bonus's crystal price, not a sum over the listed prizes.
            TotalValue.Set(data.BluelightBonusData.PriceCrystals);
            Content.Set(user, TrophiesHelper.GetTrophyItemContexts(user, data.BluelightBonusData.Prize));
        }

        #endregion

        #region Flow

        public void OnClose()
        {
            Close(false);
        }

        #endregion

        public class State
        {
            /// <summary>
            /// Black market item id looked up in static data on each refresh.
            /// </summary>
            public int BlackMarketItemId;
        }
    }
}
