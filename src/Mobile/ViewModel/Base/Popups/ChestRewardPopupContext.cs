using Assets.Core.Model.Gameplay.Shop.BlackMarket.Data;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Helpers.Gems;

namespace Assets.Mobile.ViewModel.Base.Popups
{
    /// <summary>
    /// Tooltip over a bonus gem chest: its name and how many gems of which levels it holds. Chest
    /// index 0 is the first bonus chest (black market item 405), as rating rewards count them.
    /// </summary>
    public class ChestRewardPopupContext : PopupContext<ChestRewardPopupContext.State>
    {
        #region Fields to view

        public readonly StringProperty Name = new StringProperty();
        public readonly IntProperty IconIndex = new IntProperty();
        public readonly IntProperty GemCount = new IntProperty();
        public readonly IntProperty GemLevelFrom = new IntProperty();
        public readonly IntProperty GemLevelTo = new IntProperty();

        #endregion

        #region Setup

        protected override bool NullableState
        {
            get { return false; }
        }

        protected override void Set()
        {
            var item = StaticData.Current.BlackMarketData.GetType((int) BlackMarketItemId.Gem1ChestLvl1Bonus + CurrentState.ChestIndex);
            // An index past the bonus chests keeps the previous values.
            if (item == null || item.ChestData == null)
                return;

            Name.Set(item.Name);
            IconIndex.Set(GemsHelper.GetChestIconIndex(item.Id));
            GemCount.Set(item.ChestData.GemCount);
            GemLevelFrom.Set(item.ChestData.GemLevelFrom);
            GemLevelTo.Set(item.ChestData.GemLevelTo);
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
            public int ChestIndex;
        }
    }
}
