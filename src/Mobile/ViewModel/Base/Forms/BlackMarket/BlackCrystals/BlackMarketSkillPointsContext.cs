/*
 * Drives the skill-points offer row. Set stores the count and shows the per-point black-crystal
 * price from static data. OnBuy validates the purchase in black crystals and, on OK, runs a
 * command that buys the stored count.
 */
using System;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Shop.BlackMarket.Commands;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Helpers;

namespace Assets.Mobile.ViewModel.Base.Forms.BlackMarket.BlackCrystals {
    public class BlackMarketSkillPointsContext : SimpleContext, ISettableContext<int> {
        private int _extraSkills;

        public readonly BlackMarketItemPriceContext ItemPrice = new BlackMarketItemPriceContext();
        public readonly IntProperty SkillsCount = new IntProperty();
        
        /// <summary>
        /// The default count is 1, which is also the only value BlackCrystalsContext supplies.
        /// </summary>
        public void Set(int count = 1) {
            _extraSkills = count;

            SkillsCount.Set(count);
            ItemPrice.Set(Resources.FromBlackCrystals(StaticData.Current.BlackMarketData.SkillPointBlackCrystalPrice) , false);      
        }

        public void OnBuy() {
            // The command is built when OnBuy runs but executes only if validation calls
            // OnOkCallback; unlike the caravan and favourite rows, no parent callback follows.
            MiniBankHelper.ValidatePurchase(new MiniBankHelper.Params {
                Price = Resources.FromType(ResourceTypeId.BlackCrystals, Math.Abs((int)(ReadProperty<int>)ItemPrice.Price)),
                OnOkCallback = new BuySkillPointsCmd(_extraSkills).Execute
            });
        }
    }
}
