using Assets.Core.Model;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Common.SceneObjects;
using Assets.Core.Model.Gameplay.Gems.Commands;
using Assets.Core.Model.Gameplay.Shop.BlackMarket.Commands;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Helpers;
using Assets.Mobile.ViewModel.Base.Helpers.Gems;
using Assets.Mobile.ViewModel.Base.Popups.ActivategemPopup;
using Assets.Mobile.ViewModel.Base.Popups.RemoveGemsPopup;

namespace Assets.Mobile.ViewModel.Base.Popups
{
    /// <summary>
    /// Takes an active gem out of its slot: with an extractor item the gem goes back to storage,
    /// low-level gems come out free, and the destroyer removes the gem for good. An extractor the
    /// user has none of is bought first.
    /// </summary>
    public class ExtractGemPopupContext : PopupContextRefreshable<ExtractGemPopupContext.State>
    {
        public readonly GemInfoContext GemInfo = new GemInfoContext();
        public readonly StringProperty Description = new StringProperty();
        public readonly StringProperty InfoText = new StringProperty();
        public readonly IntProperty ExtractGemPopupTypeId = new IntProperty();
        public readonly ContextList<ExtractGemListItemContext> Extractors = new ContextList<ExtractGemListItemContext>();

        protected override bool NullableState
        {
            get { return false; }
        }

        protected override void Set()
        {
            MarkAsDirty();
        }

        protected override void Subscribe(UserReadGuard user)
        {
            // Bought extractors change both the counts and the popup type.
            Subscriber.Enable(user.BlackMarket.ItemsChanged);
        }

        protected override void Refresh(UserReadGuard user)
        {
            var gem = CurrentState.Gem;
            if (gem == null)
                return;

            var type = ExtractGemHelper.GetExtractGemPopupType(user, gem);
            ExtractGemPopupTypeId.Set((int) type);
            GemInfo.Set(gem);
            Description.Set(ExtractGemHelper.GetExtractGemPopupDesctiption(gem));
            InfoText.Set(ExtractGemHelper.GetExtractGemItemsExistanceInfoText(type));

            Extractors.Set(user, ExtractGemHelper.GetExtractorsList(gem, type));
            // Assigned rather than added, so a refresh does not run the handler twice per click.
            foreach (var item in Extractors)
                item.OnClick = OnExtractorClick;
        }

        private void OnExtractorClick(ExtractorActionType actionType, int? itemId)
        {
            var gemId = CurrentState.Gem.Id;
            switch (actionType)
            {
                case ExtractorActionType.Extract:
                    new RemoveGemCmd(gemId, itemId.Value).Execute();
                    break;
                case ExtractorActionType.GoToMarket:
                    BuyAndExtract(gemId, itemId.Value);
                    return;
                case ExtractorActionType.FreeExtract:
                case ExtractorActionType.Destroy:
                    // The server gives the gem back only at the free extraction levels.
                    new BreakGemCmd(gemId).Execute();
                    break;
            }
            ClosePopup();
        }

        private void BuyAndExtract(long gemId, int itemId)
        {
            var item = StaticData.Current.BlackMarketData.GetType(itemId);
            Resources price;
            using (var user = AppModel.ReadUser())
            {
                price = item.GetPrice(user);
            }

            MiniBankHelper.ValidatePurchase(new MiniBankHelper.Params
            {
                Price = price,
                BuyingItem = item,
                OnOkCallback = () =>
                {
                    new BuyBlackMarketItemCmd(itemId)
                        .IfOk(cmd => new RemoveGemCmd(gemId, itemId).Execute())
                        .Execute();
                    ClosePopup();
                }
            });
        }

        public class State
        {
            public SceneObject Gem;
        }
    }
}
