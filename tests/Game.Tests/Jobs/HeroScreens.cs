using System.Collections.Generic;
using Assets.Core.Model.Gameplay.Shop.BlackMarket.Data;
using Assets.Core.ViewModel;
using Assets.Mobile.ViewModel.Base.Popups;
using Game.Tests.Views;

namespace Game.Tests.Jobs
{
    /// <summary>
    /// The hero's screens that their openers open with a state.
    /// </summary>
    public sealed class HeroScreens : IScreenStates
    {
        public IEnumerable<ScreenOpening> Openings
        {
            get
            {
                yield return new ScreenOpening { Screen = PopupType.InventoryKeyBuyingPopup, State = Key };
            }
        }

        /// <summary>
        /// A chest's key (InventoryChestInfoContext.OnBuyKey).
        /// </summary>
        public static object Key()
        {
            return new InventoryKeyBuyingPopupContext.State { TypeId = (int)BlackMarketItemId.InventoryKeyUncommonTier1 };
        }
    }
}
