using System.Linq;
using Assets.Core.Model;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Navigation;
using Assets.Mobile.ViewModel.Base.Popups;
using Assets.Mobile.ViewModel.Base.Forms.UserInfo;
using Assets.Mobile.ViewModel.Military.Forms.ChooseHeroForm;
using Assets.Mobile.ViewModel.Military.Forms.UserInfo;
using Game.Tests.Start;
using Xunit;

namespace Game.Tests.Jobs
{
    /// <summary>
    /// The hero's jobs (JOBS.md 11) as the Military program runs them after the login, against the
    /// game server stand-in (stubs/GameServer/Areas/Hero.cs and its hero data files).
    /// </summary>
    public class HeroTests
    {
        [Fact]
        public void ProfileShowsTheHeroInventoryAndSortsAndEquipsItems() => Isolated.Run(() => LoggedIn.Run(session =>
        {
            // The own avatar opens the profile (UserNoteContext.OnAvatarClick).
            var form = session.OpenForm<MilitaryUserInfoContext>(FormType.CurrentUserInfoForm);
            var inventory = (MilitaryCharacterInventoryContext)form.CharacterInventory;
            Assert.Equal((int)UserInfoBaseContext.Tab.Inventory, form.Tabs.Index);
            Assert.Equal("Outpost", inventory.Name.Value);
            Assert.Equal(new[] { 101L, 102L }, inventory.MainStore.Slots.List.Where(s => s.ContainsItem).Select(s => s.InventoryItemId));
            Assert.Equal("25", inventory.DustQuantity.Value);
            Assert.Equal("3", inventory.KeysQuantity.Value);

            // The sort button: the rarer boots go first.
            inventory.OnSort();
            session.Until(() => session.Server.Requests.Any(r => r.Method == "Inventory.Reorder"));
            session.Frames(5);
            Assert.Equal(new[] { 102L, 101L }, inventory.MainStore.Slots.List.Where(s => s.ContainsItem).Select(s => s.InventoryItemId));

            // The helmet, picked in the store, goes on the hero.
            inventory.MainStore.Slots.List.First(s => s.InventoryItemId == 101).OnSelect();
            session.Frames(3);
            inventory.ItemInfoContext.OnUse();
            session.Until(() => session.Server.Requests.Any(r => r.Method == "Inventory.MoveItemToActiveSlot"));
            session.Frames(5);
            using (var user = AppModel.ReadUser())
                Assert.Equal(2, user.Inventory.GetInventoryItem(101).InventoryItemInfo.SlotId);
            Assert.Contains(inventory.LeftSlots.List.Concat(inventory.RightSlots.List), s => s.InventoryItemId == 101);
            Assert.Equal(2, (int)session.Server.State.GameData["vn"]["it"]["101"]["ri"]["s"]);
        }));
        [Fact]
        public void InventoryUpgradesAnItemUnlocksASlotAndBuysAKey() => Isolated.Run(() => LoggedIn.Run(session =>
        {
            var form = session.OpenForm<MilitaryUserInfoContext>(FormType.CurrentUserInfoForm);
            var inventory = form.CharacterInventory;

            // The item's upgrade button asks first (InventoryActionConfirmationPopup); its action
            // upgrades for dust.
            inventory.MainStore.Slots.List.First(s => s.InventoryItemId == 101).OnSelect();
            session.Frames(3);
            inventory.ItemInfoContext.OnUpgrade();
            session.Frames(3);
            Act(LoggedIn.Opened<IPopupState>(p => p.Type == PopupType.InventoryActionConfirmationPopup && p.IsOpened), "OnAction");
            session.Until(() => session.Server.Requests.Any(r => r.Method == "Inventory.UpgradeItem"));
            session.Frames(3);
            Assert.Equal("15", inventory.DustQuantity.Value);

            // The locked store slot offers its unlock (InventorySlotsUnlockPopup), paid in money.
            inventory.MainStore.Slots.List.First(s => s.Locked).OnSelect();
            var unlock = session.OpenPopup<InventorySlotsUnlockPopupContext>(PopupType.InventorySlotsUnlockPopup);
            Assert.True(unlock.CanBuy);
            unlock.OnBuy();
            session.Until(() => session.Server.Requests.Any(r => r.Method == "Inventory.BuyStorageSlots"));
            session.Frames(3);
            Assert.False(inventory.MainStore.Slots.List.Any(s => s.Locked));
            using (var user = AppModel.ReadUser())
                Assert.Equal(4000, user.Resources.Raw.Money);

            // A chest's key is bought from its popup (InventoryChestInfoContext.OnBuyKey).
            var key = session.OpenPopup<InventoryKeyBuyingPopupContext>(PopupType.InventoryKeyBuyingPopup, HeroScreens.Key());
            Assert.Equal(2, key.KeysQuantity.Value);
            key.OnBuy();
            session.Frames(3);
            Act(LoggedIn.Opened<IPopupState>(p => p.Type == PopupType.PurchaseConfirmationPopup && p.IsOpened), "OnOkClick");
            // The black market's area answers the purchase.
            session.Until(() => session.Server.Requests.Any(r => r.Method == "BlackMarket.BuyItem" && r.Body.Contains("\"i\":2500")));
        }));

        [Fact]
        public void ChoosesAnotherHero() => Isolated.Run(() => LoggedIn.Run(session =>
        {
            // The profile's change-hero button (CharacterInventoryContext.OnChangeCharacter).
            var form = session.OpenForm<MilitaryUserInfoContext>(FormType.CurrentUserInfoForm);
            form.CharacterInventory.OnChangeCharacter();
            session.Frames(3);
            var choose = (MilitaryChooseCharacterFormContext)ContextOf(LoggedIn.Opened<IFormState>(f => f.Type == FormType.ChooseCharacterForm && f.IsOpened));
            Assert.Equal(3, choose.Characters.List.Count);
            Assert.Equal("Sergeant", choose.Name.Value);
            Assert.Equal(1, choose.Quantity.Value);

            choose.Characters.List[1].OnSelect();
            choose.OnUseItem();
            // The sector's avatar is none of the static ones: the Military form asks for another.
            session.Until(() => session.Server.Requests.Any(r => r.Method == "SetRaceAndGenderEx"));
            session.Frames(5);
            using (var user = AppModel.ReadUser())
            {
                Assert.Equal(2, user.Character.CharacterTypeId);
                Assert.Equal(0, user.BlackMarket.GetItemsCount(902));
            }
            Assert.Equal("Tank commander", choose.Name.Value);
            Assert.False(choose.ShowUseButton);
        }));

        /// <summary>
        /// A command as its button's binding calls it, on the context of the view.
        /// </summary>
        private static void Act(object view, string command)
        {
            var context = ContextOf(view);
            context.GetType().GetMethod(command).Invoke(context, null);
        }

        private static object ContextOf(object view)
        {
            Assert.NotNull(view);
            return view.GetType().GetProperties().Where(p => p.Name == "Context").Select(p => p.GetValue(view)).First(c => c != null);
        }
    }
}
