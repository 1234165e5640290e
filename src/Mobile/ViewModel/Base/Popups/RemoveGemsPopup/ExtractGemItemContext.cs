/*
 * Fills bindable display state for one gem-extraction item (icon index, count and selection flag)
 * from user data, a black market item and the extractor type, via ExtractGemHelper.
 */
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Shop.BlackMarket.Data;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Helpers.Gems;

namespace Assets.Mobile.ViewModel.Base.Popups.RemoveGemsPopup
{
    public class ExtractGemItemContext : SimpleContext
    {
        public readonly IntProperty IconIndex = new IntProperty();
        public readonly IntProperty Count = new IntProperty();
        public readonly BoolProperty SelectionVisibility = new BoolProperty();

        public ExtractGemItemContext()
        {
        }

        public void Set(UserReadGuard user, BlackMarketItem item, ExtractorType extractorType)
        {
            int count = ExtractGemHelper.GetExtractGemItemsCount(user, item);
            IconIndex.Set((int) ExtractGemHelper.GetExtractItemType(item, extractorType));
            Count.Set(count);
            // The free extractor shows the selection even at a count of 0; any other extractor
            // shows it only when count is at least 1.
            SelectionVisibility.Set(extractorType == ExtractorType.FreeExtractor || count > 0);
        }
    }
}
