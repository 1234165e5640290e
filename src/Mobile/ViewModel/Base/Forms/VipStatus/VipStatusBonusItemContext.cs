/*
 * Represents one bonus row. Set stores the icon index, localizes the explanation key and formats
 * the counter according to the icon. Quest counts and inventory get a "+" prefix, for example 2
 * becomes "+2". Autocomplete and chat hide the counter. Every other icon gets a percent suffix,
 * for example 15 becomes "15%".
 */
using Assets.Core.Model.Common.Localization;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;

namespace Assets.Mobile.ViewModel.Base.Forms.VipStatus
{
    public class VipStatusBonusItemContext : SimpleContext, ISettableContext<VipStatusBonusItemContext.Params>
    {
        public readonly IntProperty IconIndex = new IntProperty();
        public readonly StringProperty BonusCounter = new StringProperty();
        public readonly StringProperty Explanation = new StringProperty();
        /// <summary>
        /// Starts true. Set only ever switches it to false.
        /// </summary>
        public readonly BoolProperty ShowBonusCounter = new BoolProperty(true);

        public VipStatusBonusItemContext()
        {
            
        }

        public void Set(Params data)
        {
            IconIndex.Set(data.IconIndex);
            Explanation.Set(Localizer.Instance.Localize(data.Explanation));

            // Switches on the stored int, so each case casts a StatisticsResource member to int
            // for comparison.
            switch (IconIndex)
            {
                case (int)StatisticsResource.DailyQuest:
                case (int)StatisticsResource.AllianceQuest:
                case (int)StatisticsResource.VipDailyQuest:
                case (int)StatisticsResource.Inventory:
                    {
                        BonusCounter.Set("+" + data.BonusCounter);
                        break;
                    }
                case (int)StatisticsResource.AutoRepairVip:
                case (int)StatisticsResource.Chat:
                    {
                        // For these icons BonusCounter is not written at all. Only the visibility
                        // flag changes.
                        ShowBonusCounter.Set(false);
                        break;
                    }
                default:
                    BonusCounter.Set(data.BonusCounter + "%");
                    break;
            }
        }

        public class Params
        {
            public int IconIndex;
            public int BonusCounter;
            public string Explanation;
        }
    }
}
