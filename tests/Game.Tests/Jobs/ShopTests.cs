using System;
using System.Linq;
using System.Text.Json.Nodes;
using Assets.Core.Model;
using Assets.Core.Model.Gameplay.Shop.BlackMarket.Commands;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Navigation;
using Assets.Core.Views.Base.Common;
using Assets.Mobile.ViewModel.Base.Forms.Settings;
using Assets.Mobile.ViewModel.Base.Popups;
using Assets.Mobile.ViewModel.Military.Forms.BlackMarket;
using Assets.Mobile.ViewModel.Military.Forms.Hospital;
using Assets.Mobile.ViewModel.Military.Forms.TemporarySkinInfo;
using Assets.Mobile.ViewModel.Military.Popups.GlobalMap;
using Assets.Mobile.Views.Base.Controls;
using Assets.Mobile.Views.Base.Forms;
using Assets.Mobile.Views.Base.Popups;
using Assets.Mobile.Views.Military.Controls.MainScene;
using Assets.Mobile.Views.Military.Forms;
using Assets.Mobile.Views.Military.Popups;
using Game.Tests.Start;
using UnityEngine;
using Xunit;

namespace Game.Tests.Jobs
{
    /// <summary>
    /// The shop's jobs as the Military program runs them, against the game server stand-in
    /// (stubs/GameServer/Areas/Shop.cs) and the store plugin's stand-in, which answers each
    /// purchase as not paid.
    /// </summary>
    public class ShopTests
    {
        /// <summary>
        /// The header's bank button opens the bank, which lists the store's products; a purchase
        /// ends in the code's own unpaid path (its error alert).
        /// </summary>
        [Fact]
        public void BankPurchaseEndsUnpaid() => Isolated.Run(() => LoggedIn.Run(session =>
        {
            var header = LoggedIn.Opened<HeaderResourcesView>(v => true).Context;
            header.OnBank();
            session.Until(() => LoggedIn.Opened<MilitaryBankForm>(f => f.IsOpened) != null);
            var bank = LoggedIn.Opened<MilitaryBankForm>(f => f.IsOpened).Context;
            Assert.Equal(new[] { 500L, 1200L }, bank.BankItems.List.Select(i => i.Amount.Value));

            bank.BankItems.List[0].OnClickBuy();
            session.Until(() => LoggedIn.Opened<IPopupState>(p => p.Type == PopupType.ErrorPopup && p.IsOpened) != null);
            Assert.False(AppModel.Payments.HasPayments);
        }));

        /// <summary>
        /// The main navigation's black market lists its items; one bought is confirmed in the
        /// purchase confirmation, goes to the server and leaves its price, and the user owns it.
        /// </summary>
        [Fact]
        public void BlackMarketItemBoughtAfterConfirmation() => Isolated.Run(() => LoggedIn.Run(session =>
        {
            var items = OpenBlackMarket(session, 0) as MilitaryItemsTabContext;
            Assert.Equal(3, items.ConstructionItemsCollection.Count);

            items.ConstructionItemsCollection.List[1].OnBuy();
            session.Frames(3);
            LoggedIn.Opened<PurchaseConfirmationPopup>(p => p.IsOpened).Context.OnOkClick();
            session.Until(() => session.Server.Requests.Any(r => r.Method == "BlackMarket.BuyItem"));
            session.Frames(10);
            using (var user = AppModel.ReadUser())
            {
                Assert.Equal(50 - 30, user.Resources.Raw.GoldMoney);
                Assert.Equal(1, user.BlackMarket.GetItemsCount(102));
            }
            Assert.Empty(session.Errors);
        }));

        /// <summary>
        /// The level control's purchase of the experience missing for the next level, confirmed,
        /// raises the user's level for its gold.
        /// </summary>
        [Fact]
        public void ExperienceBoughtForTheNextLevel() => Isolated.Run(() => LoggedIn.Run(session =>
        {
            LoggedIn.Opened<UserLevelControl>(v => true).Context.OnBuyLevelUp();
            session.Frames(3);
            var popup = LoggedIn.Opened<PurchaseLevelUpPopup>(p => p.IsOpened).Context;
            Assert.Equal(100, popup.RequiredExperience.Value);
            popup.OnClick();
            session.Frames(3);
            LoggedIn.Opened<PurchaseConfirmationPopup>(p => p.IsOpened).Context.OnOkClick();
            session.Until(() => session.Server.Requests.Any(r => r.Method == "BlackMarket.BuyExperience"));
            session.Frames(10);
            using (var user = AppModel.ReadUser())
            {
                Assert.Equal(2, user.Experience.Level);
                Assert.Equal(50 - popup.ResourceCount.Value, user.Resources.Raw.GoldMoney);
            }
            Assert.Empty(session.Errors);
        }));

        /// <summary>
        /// Experience bought without the gold for it is refused: the gold and the level stay, and
        /// nothing goes to the server.
        /// </summary>
        [Fact]
        public void ExperienceWithoutTheGoldIsRefused() => Isolated.Run(() => LoggedIn.Run(session =>
        {
            using (var user = AppModel.EditUser())
                user.Resources.Raw.GoldMoney = 0;
            new BuyExperienceCmd().Execute();
            session.Frames(10);
            using (var user = AppModel.ReadUser())
            {
                Assert.Equal(0, user.Resources.Raw.GoldMoney);
                Assert.Equal(1, user.Experience.Level);
            }
            Assert.DoesNotContain(session.Server.Requests, r => r.Method == "BlackMarket.BuyExperience");
        }));

        /// <summary>
        /// A resource pack opens its buying popup; too little gold for an item opens the missing
        /// resources popup, which leads to the bank; the server's refusal of a purchase gives the
        /// gold back and ends in the error alert.
        /// </summary>
        [Fact]
        public void PurchaseRules() => Isolated.Run(() => LoggedIn.Run(session =>
        {
            var resources = OpenBlackMarket(session, 4) as MilitaryResourcesTabContext;
            Assert.Equal(2, resources.MoneyKitCollection.Count);
            resources.MoneyKitCollection.List[0].OnBuy();
            session.Frames(3);
            Assert.NotNull(LoggedIn.Opened<IPopupState>(p => p.Type == PopupType.ResourcePackBuyingPopup && p.IsOpened));
            AppViewModel.Alerts.CloseAllPopups();
            session.Frames(3);

            var items = Tab<MilitaryItemsTabContext>(session, 0);
            items.ConstructionItemsCollection.List[2].OnBuy();
            session.Frames(3);
            LoggedIn.Opened<MissingResourcesSimplePopup>(p => p.IsOpened).Context.OnOkClick();
            session.Until(() => LoggedIn.Opened<MilitaryBankForm>(f => f.IsOpened) != null);
            AppViewModel.Forms.OpenPrevious();
            session.Frames(3);

            items = Tab<MilitaryItemsTabContext>(session, 0);
            session.Server.Rewrite = (method, reply) => method == "BlackMarket.BuyItem" ? GameServer.Reply.Fault("Refused") : reply;
            items.ConstructionItemsCollection.List[0].OnBuy();
            session.Frames(3);
            LoggedIn.Opened<PurchaseConfirmationPopup>(p => p.IsOpened).Context.OnOkClick();
            session.Until(() => LoggedIn.Opened<IPopupState>(p => p.Type == PopupType.ErrorPopup && p.IsOpened) != null);
            using (var user = AppModel.ReadUser())
                Assert.Equal(50, user.Resources.Raw.GoldMoney);
        }));

        /// <summary>
        /// The black market's hospital tab lists the wounded that gold brings back; all of them
        /// selected cost the stand-in's 2 gold each, as no resurrection discount is on.
        /// </summary>
        [Fact]
        public void BlackMarketHospitalPricesThePaidWounded() => Isolated.Run(() => LoggedIn.Run(WithPaidLosses, session =>
        {
            var hospital = OpenBlackMarket(session, 2) as MilitaryHospitalTabContext;
            var wounded = hospital.MilitaryHospitalItems.List.Single();
            wounded.SelectTroops(wounded.MaxUnitQuantity.Value);
            session.Frames(2);
            Assert.Equal(10 * 2, hospital.SapphireAmount.Value);
            Assert.Empty(session.Errors);
        }));

        /// <summary>
        /// A VIP level-up that the sign-in tells of opens the VIP level-up popup as the main scene
        /// starts, with the level's bonuses; its explanation opens the VIP status explanation.
        /// </summary>
        [Fact]
        public void VipLevelUpOpensAtTheStart() => Isolated.Run(() => LoggedIn.Run(server => SignInWith(server, signIn => signIn["vl"] = true), session =>
        {
            session.Until(() => LoggedIn.Opened<VipLevelUpPopup>(p => p.IsOpened) != null);
            var popup = LoggedIn.Opened<VipLevelUpPopup>(p => p.IsOpened).Context;
            Assert.Equal(1, popup.Level.Value);
            Assert.True(popup.Bonuses.Count >= 2);
            popup.ExplanationVipStatusCurrentLevelClickHandler();
            session.Until(() => LoggedIn.Opened<VipStatusExplanationForm>(f => f.IsOpened) != null);
            Assert.Empty(session.Errors);
        }));

        /// <summary>
        /// With a treasure event, the header's bank button opens the treasure box, which shows
        /// the user's discount promotion and marks it read with the server; its full pack opens
        /// the promotion pack form, whose purchase ends in the code's own unpaid path.
        /// </summary>
        [Fact]
        public void TreasureBoxShowsTheDiscountPack() => Isolated.Run(() => LoggedIn.Run(WithTreasureAndDiscount, session =>
        {
            LoggedIn.Opened<HeaderResourcesView>(v => true).Context.OnBank();
            session.Until(() => LoggedIn.Opened<MilitaryTreasureBoxForm>(f => f.IsOpened) != null);
            var box = LoggedIn.Opened<MilitaryTreasureBoxForm>(f => f.IsOpened).Context;
            session.Until(() => session.Server.Requests.Any(r => r.Method == "MarkOfferRead"));
            Assert.Equal(2, box.DiscountPack.Items.Count + box.DiscountPack.SpecialItems.Count);

            box.DiscountPack.OnShowMore();
            session.Until(() => LoggedIn.Opened<MilitaryPromotionPackForm>(f => f.IsOpened) != null);
            session.Frames(3);
            LoggedIn.Opened<MilitaryPromotionPackForm>(f => f.IsOpened).Context.Pack.Value.OnGetPack();
            session.Until(() => LoggedIn.Opened<IPopupState>(p => p.Type == PopupType.ErrorPopup && p.IsOpened) != null);
        }));

        /// <summary>
        /// The bank lists the user's first-deposit packs; one shown in full in the promotion pack
        /// form is bought unpaid.
        /// </summary>
        [Fact]
        public void FirstDepositPackFromTheBank() => Isolated.Run(() => LoggedIn.Run(WithFirstDepositPacks, session =>
        {
            LoggedIn.Opened<HeaderResourcesView>(v => true).Context.OnBank();
            session.Until(() => LoggedIn.Opened<MilitaryBankForm>(f => f.IsOpened) != null);
            var bank = LoggedIn.Opened<MilitaryBankForm>(f => f.IsOpened).Context;
            session.Frames(3);
            Assert.Equal(2, bank.AggressiveItems.Count);

            bank.AggressiveItems.List[0].OnShowMore();
            session.Until(() => LoggedIn.Opened<MilitaryPromotionPackForm>(f => f.IsOpened) != null);
            session.Frames(3);
            var pack = LoggedIn.Opened<MilitaryPromotionPackForm>(f => f.IsOpened).Context.Pack.Value;
            Assert.Equal("Starter pack", pack.Title.Value);
            pack.OnGetPack();
            session.Until(() => LoggedIn.Opened<IPopupState>(p => p.Type == PopupType.ErrorPopup && p.IsOpened) != null);
        }));

        /// <summary>
        /// A gift code entered in the settings' options gives its gift, whose reward popup lists
        /// its prizes and takes them by closing the gift's quest, while the HUD quest button
        /// follows the quests; an empty code shows the alert and sends nothing.
        /// </summary>
        [Fact]
        public void GiftCodeGivesItsGift() => Isolated.Run(() => LoggedIn.Run(session =>
        {
            var settings = session.OpenForm<SettingsContext>(FormType.SettingsForm, new SettingsContext.State { TabToOpen = SettingsContext.Tab.Profile });
            settings.Tabs.Index = (int)SettingsContext.Tab.VariaSettings;
            session.Frames(2);
            var giftCode = ((OptionsContext)((VariaSettingsContext)settings.Tabs[2]).Tabs[0]).GiftCode;
            giftCode.OnApplyClick();
            Assert.True(giftCode.ShowAlert.Value);

            var button = LoggedIn.Opened<MilitaryQuestButtonView>(v => true).Context;
            giftCode.GiftCode.Set("MILITARY-GIFT");
            giftCode.OnApplyClick();
            session.Until(() => LoggedIn.Opened<GiftRewardPopup>(p => p.IsOpened) != null);
            var gift = LoggedIn.Opened<GiftRewardPopup>(p => p.IsOpened).Context;
            session.Frames(2);
            Assert.Equal("Welcome gift", gift.Name.Value);
            Assert.Equal(3, gift.Reward.Count);
            Assert.Equal(2, button.Amount.Value); // the HUD quest button counts the held gift
            button.OnBadgeClick(); // the other completed quest's reward claimed meanwhile
            session.Frames(3);
            LoggedIn.Opened<MilitaryQuestRewardPopup>(p => p.IsOpened).Context.OnGetRewardClick();
            session.Until(() => { using (var user = AppModel.ReadUser()) return user.Quests.GetStateByQuestId(2) == null; });
            session.Frames(2);
            Assert.Equal(1, button.Amount.Value);
            gift.OnGetRewardClick();
            session.Until(() => { using (var user = AppModel.ReadUser()) return user.Quests.GetStateByQuestId(20) == null; });
            session.Frames(2);
            Assert.Equal(0, button.Amount.Value);
            Assert.Single(session.Server.Requests, r => r.Method == "Gift.ApplyCode");
            Assert.Empty(session.Errors);
        }));

        /// <summary>
        /// With the attack and defence boost on offer, its offer popup opens as the main scene
        /// starts, with the boost's store price; buying it ends in the code's own unpaid path.
        /// </summary>
        [Fact]
        public void AttackDefenseBoostOfferOpensAtTheStart() => Isolated.Run(() => LoggedIn.Run(
            server => SignInWith(server, signIn => signIn["z"].AsArray().Add("bmi_effect_attack_defense_enabled")), session =>
        {
            session.Until(() => LoggedIn.Opened<IPopupState>(p => p.Type == PopupType.AttackDefenseBoostItemOfferPopup && p.IsOpened) != null);
            var view = LoggedIn.Opened<IPopupState>(p => p.Type == PopupType.AttackDefenseBoostItemOfferPopup && p.IsOpened);
            var offer = ((Popup<AttackDefenseBoostItemOfferPopupContext>)view).Context.AttackDefenseBoostItem;
            session.Frames(2);
            Assert.True(offer.IsActive.Value);
            offer.BuyOffer();
            session.Until(() => LoggedIn.Opened<IPopupState>(p => p.Type == PopupType.ErrorPopup && p.IsOpened) != null);
        }));

        /// <summary>
        /// A bluelight bonus the user has obtained opens the bluelight popup as the main scene
        /// starts, with the chest's prizes, and takes the bonus; the chest, opened, gives them.
        /// </summary>
        [Fact]
        public void BluelightChestOpensAtTheStart() => Isolated.Run(() => LoggedIn.Run(WithBluelightBonus, session =>
        {
            session.Until(() => LoggedIn.Opened<IPopupState>(p => p.Type == PopupType.BlueLightPopup && p.IsOpened) != null);
            var view = LoggedIn.Opened<IPopupState>(p => p.Type == PopupType.BlueLightPopup && p.IsOpened);
            var popup = ((Popup<BlueLightPopupContext>)view).Context;
            session.Until(() => session.Server.Requests.Any(r => r.Method == "bluelight.removebonus"));
            Assert.Equal(2, popup.Content.Count);

            popup.OnOpenChest();
            session.Until(() => popup.Opened.Value);
            using (var user = AppModel.ReadUser())
            {
                Assert.Equal(5000 + 3000, user.Resources.Raw.Money, 0);
                Assert.Equal(0, user.BlackMarket.GetItemsCount(12001));
            }
        }));

        /// <summary>
        /// A map sector whose temporary skin is on shows it in its menu, whose skin info opens
        /// the skin's form with the note's bonuses; the user's own skin is off, but no offer has
        /// this skin, so it is not for sale (the form has no activation of its own).
        /// </summary>
        [Fact]
        public void ASectorsTemporarySkinShowsItsInfo() => Isolated.Run(() => LoggedIn.Run(session =>
        {
            MapTests.OpenMap(session).Sectors.Contexts.Single(s => s.User.UserId == 1003).OpenMenu();
            session.Frames(3);
            var menu = MapTests.Popup<MilitaryGlobalMapSectorMenuContext>(PopupType.GlobalMapSectorMenuPopup);
            Assert.True(menu.HasActiveSkin.Value);
            Assert.Equal("Winter city", menu.SkinName.Value);

            menu.OpenSkinInfo();
            session.Frames(3);
            var form = MapTests.Form<TemporarySkinInfoFormContext>(FormType.TemporarySkinInfoForm);
            Assert.Equal("Winter city", form.TitleText.Value);
            Assert.Equal(2, form.SkinInfo.Bonuses.Count);
            Assert.False(form.IsBuyable.Value);
            Assert.Empty(session.Errors);
        }));

        /// <summary>
        /// The user's bluelight has given its chest, which the user holds.
        /// </summary>
        private static void WithBluelightBonus(Network.StandInServer server)
        {
            var gameData = server.State.GameData;
            gameData["bl"] = JsonNode.Parse("{\"l\": 1, \"d\": {\"1\": {\"i\": 1, \"si\": 1, \"sp\": [100, 300], \"pc\": 150, \"pr\": 300, \"bs\": 1, \"bi\": 12001, \"ob\": [12001], "
                + "\"st\": \"2026-01-01T00:00:00.000Z\", \"et\": \"2099-01-01T00:00:00.000Z\"}}}");
            gameData["bm"]["bmi"] = JsonNode.Parse("{\"12001\": {\"c\": 1}}");
        }

        /// <summary>
        /// The user has 10 infantry wounded that only gold brings back.
        /// </summary>
        private static void WithPaidLosses(Network.StandInServer server)
        {
            server.State.GameData["td"]["o"] = JsonNode.Parse("[{\"d\": \"2026-01-01T00:00:00.000Z\", \"e\": \"2099-01-01T00:00:00.000Z\", \"l\": {\"t\": {\"1\": 10}}}]");
        }

        /// <summary>
        /// The user has two first-deposit quests open.
        /// </summary>
        private static void WithFirstDepositPacks(Network.StandInServer server)
        {
            var states = server.State.GameData["qd"]["q"].AsArray();
            for (var i = 0; i < 2; i++)
                states.Add(JsonNode.Parse("{\"l\": " + (7 + i) + ", \"i\": " + (60001 + i) + ", \"s\": 5, \"a\": \"2026-01-01T00:00:00.000Z\", \"c\": [{\"s\": 0, \"i\": {\"c\": 0, \"w\": " + i + "}}]}"));
        }

        /// <summary>
        /// The user has a treasure event and a discount promotion on the second store product.
        /// </summary>
        private static void WithTreasureAndDiscount(Network.StandInServer server)
        {
            var gameData = server.State.GameData;
            gameData["qd"]["q"].AsArray().Add(JsonNode.Parse("{\"l\": 6, \"i\": 9001, \"s\": 5, \"a\": \"2026-01-01T00:00:00.000Z\", \"c\": []}"));
            gameData["po"] = JsonNode.Parse("{\"n\": 2, \"e\": [{\"i\": 1, \"t\": 3, \"z\": 2, \"u\": 3, \"bp\": 20, \"gp\": 300, \"isj\": \"{}\", \"g\": \"2026-01-01T00:00:00.000Z\", \"v\": \"2099-01-01T00:00:00.000Z\", "
                + "\"p\": {\"p\": {\"r\": {\"m\": 5000}}, \"s\": {\"r\": {\"u\": 2000}}}}]}");
        }

        /// <summary>
        /// The sign-in's result (its "l") changed as it goes on the wire, signed anew.
        /// </summary>
        internal static void SignInWith(Network.StandInServer server, Action<JsonObject> change)
        {
            server.Rewrite = (method, reply) =>
            {
                if (method != "SignIn2")
                    return reply;
                var result = JsonNode.Parse(reply.Substring(reply.IndexOf('\n') + 1));
                change(result["l"].AsObject());
                return GameServer.Reply.Sign(result.ToJsonString(), method + server.State.SocialId + server.State.GameAuthKey);
            };
        }

        /// <summary>
        /// The black market as the main navigation opens it, on the tab of that index.
        /// </summary>
        private static object OpenBlackMarket(LoggedIn session, int tab)
        {
            LoggedIn.Opened<MilitaryMainNavigationView>(v => true).Context.OnShowBlackMarketClick();
            session.Until(() => LoggedIn.Opened<MilitaryBlackMarketForm>(f => f.IsOpened) != null);
            return Tab<object>(session, tab);
        }

        private static T Tab<T>(LoggedIn session, int index) where T : class
        {
            var market = LoggedIn.Opened<MilitaryBlackMarketForm>(f => f.IsOpened).Context;
            market.RootTabs.Tabs.TabIndex.Set(index);
            session.Frames(3);
            return market.RootTabs.Tabs.ElementAt(index) as T;
        }
    }
}
