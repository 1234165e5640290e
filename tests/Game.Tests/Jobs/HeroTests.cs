using System.Linq;
using Assets.Core.Model;
using Assets.Core.ViewModel;
using Assets.Mobile.ViewModel.Base.Forms.UserInfo;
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
    }
}
