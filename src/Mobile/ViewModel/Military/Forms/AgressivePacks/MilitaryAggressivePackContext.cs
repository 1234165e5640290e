/*
 * Adapts the aggressive pack offer for this game mode. It subscribes to three extra user
 * collections, picks a banner image from the pack's first-deposit type, and leaves the default
 * banner unset. Show more opens the full promotion pack form with this pack's state. When the pack
 * contains a temporary skin trophy, a successful purchase validation opens the skins category of
 * My Items. That callback is subscribed together with a failure handler, and whichever fires first
 * removes both.
 */
namespace Assets.Mobile.ViewModel.Military.Forms.AgressivePacks
{
    using System.Linq;
    using Assets.Core.Model;
    using Assets.Core.Model.Common.AbTests;
    using Assets.Core.Model.Common.Settings;
    using Assets.Core.Model.Gameplay;
    using Assets.Core.Model.Gameplay.Quests.Data;
    using Assets.Core.ViewModel;
    using Assets.Core.ViewModel.Common.Contextes.Core;
    using Assets.Core.ViewModel.Common.Navigation;
    using Assets.Mobile.ViewModel.Base.Controls.TrophyItems;
    using Assets.Mobile.ViewModel.Base.Forms.Bank;
    using Assets.Mobile.ViewModel.Base.Forms.BlackMarket;
    using Assets.Mobile.ViewModel.Base.Forms.MyItems;
    using Assets.Mobile.ViewModel.Base.Forms.PromotionPacks;


    public class MilitaryAggressivePackContext : AggressivePackContext
    {
        /// <summary>
        /// Compared against each item's TrophyType cast to int in SetPurchaseValidatedCallback.
        /// </summary>
        private const int TemporarySkinTrophyType = 51;

        public MilitaryAggressivePackContext()
        {
        }

        protected override void Subscribe(UserReadGuard user)
        {
            base.Subscribe(user);

            // These are added on top of the base subscriptions, so changes to these collections
            // also reach this context.
            Subscriber.Enable(user.InventoryDestroyers.OnChanged);
            Subscriber.Enable(user.Researchers.OnChanged);
            Subscriber.Enable(user.Workers.OnChanged);
        }

        protected override void SetFirstDepositBanner(Quest quest)
        {
            // Without a first-deposit pack type, the banner is not set and keeps its previous
            // value.
            if (quest.FirstDepositPackTypeId != null)
            {
                BannerName.Set(GetBannerName(quest.FirstDepositPackTypeId.Value));
            }
        }

        /// <summary>
        /// Left empty, so this override sets no default banner whatever packContainsWorker is.
        /// </summary>
        protected override void SetDefaultBanner(bool packContainsWorker)
        {
        }

        /// <summary>
        /// Maps each pack type to a banner name. Four types (UnitsAttack, Research, Construction,
        /// SpecialHero) use a "2" variant only when the language is English and the user is in the
        /// NewAggressivePacksImages A/B group; a non-English user in that group still gets the
        /// plain name. Unknown types are logged and yield an empty string.
        /// </summary>
        private static string GetBannerName(FirstDepositPackTypeId id)
        {
            switch (id)
            {
                case FirstDepositPackTypeId.UnitsAttack:
                    return AppModel.GetCurrentLanguage() == Language.English && AppModel.AbTest.IsUserInGroup(AbTestGroupId.NewAggressivePacksImages) ? "AggressivePacksOffUnitsBackground2" : "AggressivePacksOffUnitsBackground";
                case FirstDepositPackTypeId.UnitsDefense:
                    return "AggressivePacksDefUnitsBackground";
                case FirstDepositPackTypeId.UnitsMixed:
                    return "AggressivePacksMixUnitsBackground";
                case FirstDepositPackTypeId.Research:
                    return AppModel.GetCurrentLanguage() == Language.English && AppModel.AbTest.IsUserInGroup(AbTestGroupId.NewAggressivePacksImages) ? "AggressivePacksResearchBackground2" : "AggressivePacksResearchBackground";
                case FirstDepositPackTypeId.Construction:
                    return AppModel.GetCurrentLanguage() == Language.English && AppModel.AbTest.IsUserInGroup(AbTestGroupId.NewAggressivePacksImages) ? "AggressivePacksConstructBackground2" : "AggressivePacksConstructBackground";
                case FirstDepositPackTypeId.SpecialTroopsBoosters:
                // Both item pack types share one banner.
                case FirstDepositPackTypeId.SpecialMixedItems:
                    return "AggressivePacksItemsBackground";
                case FirstDepositPackTypeId.ExtraGoldMixedItems:
                    return "AggressivePacksMoreMoneyBackground";
                case FirstDepositPackTypeId.SpecialHero:
                    return AppModel.GetCurrentLanguage() == Language.English && AppModel.AbTest.IsUserInGroup(AbTestGroupId.NewAggressivePacksImages) ? "AggressivePacksSpecialHeroBackground2" : "AggressivePacksSpecialHeroBackground";
                case FirstDepositPackTypeId.ExtraGoldMixedUnitsAndItems:
                    return "AggressivePacksGoldUnitsItemsBackground";
                case FirstDepositPackTypeId.TemporarySkin:
                    return "AggressivePacksSectorSkin1Background";
                default:
                    Log.ErrorFormat("Invalid pack type: Id = {0}", id);
                    return string.Empty;
            }
        }

        public override void OnShowMore()
        {
            FormManager forms = AppViewModel.Forms;
            // The form receives this pack's quest state, discount and color index, and it shows a
            // back button.
            var state = new PromotionPackFormContext.State
            {
                QuestStateRef = State,
                Discount = Discount,
                ColorIndex = ColorIndex,
                ShowBackButton = true
            };

            forms.Open(FormType.PromotionPackForm, state);
        }

        protected override void SetPurchaseValidatedCallback()
        {
            // The skin trophy may be in either the special items or the regular items.
            if (SpecialItems.List.Any(i => (int)i.TrophyType == TemporarySkinTrophyType) ||
                Items.List.Any(i => (int)i.TrophyType == TemporarySkinTrophyType))
            {
                // Both handlers unsubscribe the pair, so the pair fires at most once per
                // subscription.
                AppModel.Payments.OnPurchasesValidated.Subscribe(OpenInventroy);
                AppModel.Payments.OnPurchasesFailed.Subscribe(UnsubscribeOpenInventory);
            }
        }

        /// <summary>
        /// Opens My Items on the Skins category, then removes both purchase handlers.
        /// </summary>
        private void OpenInventroy(UserReadGuard user)
        {
            AppViewModel.Forms.Open(FormType.MyItemsForm, new MyItemsBaseContext.State(Categories.Skins));

            AppModel.Payments.OnPurchasesValidated.Unsubscribe(OpenInventroy);
            AppModel.Payments.OnPurchasesFailed.Unsubscribe(UnsubscribeOpenInventory);
        }

        /// <summary>
        /// On a failed purchase, both handlers are removed without opening anything.
        /// </summary>
        private void UnsubscribeOpenInventory(UserReadGuard user)
        {
            AppModel.Payments.OnPurchasesValidated.Unsubscribe(OpenInventroy);
            AppModel.Payments.OnPurchasesFailed.Unsubscribe(UnsubscribeOpenInventory);
        }
    }
}
