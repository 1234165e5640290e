/*
 * These xUnit facts drive the hero's screens through their view-model contexts after a login. Each
 * fact runs inside Isolated.Run and LoggedIn.Run; some pass a second lambda that edits the
 * server's game data for that fact only. A step calls a handler, waits with session.Until for the
 * server to record a request with the expected method name, then runs a few frames before
 * asserting. The assertions read the user model through AppModel.ReadUser, the contexts' bound
 * values and the server's stored JSON, so the client and the server are checked against each
 * other. The private helpers at the end find a view's context by reflection and call named
 * commands on it, as the views' bindings would.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Views.Base.Common;
using Assets.Core.Model;
using Assets.Core.Model.Common.Events;
using Assets.Core.Model.Network.GameServer.Utils;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Common.SceneObjects;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Navigation;
using Assets.Mobile.ViewModel.Base.Popups;
using Assets.Mobile.ViewModel.Base;
using Assets.Mobile.ViewModel.Base.Forms.Questinfo;
using Assets.Mobile.ViewModel.Base.Forms.BlackMarket;
using Assets.Mobile.ViewModel.Base.Forms.Dragon;
using Assets.Mobile.ViewModel.Base.Forms.BlackMarket.GemChestRemoval;
using Assets.Mobile.ViewModel.Base.Forms.Gems;
using Assets.Mobile.ViewModel.Base.Forms.MyItems;
using Assets.Mobile.ViewModel.Base.Forms.Obelisk;
using Assets.Mobile.ViewModel.Base.Forms.UserInfo;
using Assets.Mobile.ViewModel.Military.Forms.ChooseHeroForm;
using Assets.Mobile.ViewModel.Stormfall.Popups;
using Assets.Mobile.ViewModel.Military.Forms.Gems;
using Assets.Mobile.ViewModel.Military.Forms.UserInfo;
using Assets.Mobile.ViewModel.Base.Managers;
using Assets.Mobile.ViewModel.Military.Controls.MainScene;
using Assets.Mobile.ViewModel.Military.Controls.MainScene.Sector;
using Game.Tests.Start;
using Xunit;

namespace Game.Tests.Jobs
{
    /// <summary>
    /// The hero's jobs as the Military program runs them after the login, against the
    /// game server stand-in (stubs/GameServer/Areas/Hero.cs and its hero data files).
    /// </summary>
    public class HeroTests
    {
        /// <summary>
        /// The helmet 101 is checked in three places after it goes on: slot 2 in the user model, a
        /// worn slot in the left or right lists, and slot 2 in the server's stored item data. A
        /// failure in only one of them shows whether the client model, the view or the server is
        /// out of step.
        /// </summary>
        [Fact]
        public void ProfileShowsTheHeroInventoryAndItsItemActionsRun() => Isolated.Run(() => LoggedIn.Run(session =>
        {
            // The own avatar opens the profile (UserNoteContext.OnAvatarClick).
            var form = session.OpenForm<MilitaryUserInfoContext>(FormType.CurrentUserInfoForm);
            // The cast fails with InvalidCastException if the profile holds anything but the
            // Military inventory; LeftSlots and RightSlots are read through this typed variable
            // later in the fact.
            var inventory = (MilitaryCharacterInventoryContext)form.CharacterInventory;
            Assert.Equal((int)UserInfoBaseContext.Tab.Inventory, form.Tabs.Index);
            Assert.Equal("Outpost", inventory.Name.Value);
            // Only slots with ContainsItem are compared, which leaves out the chest and any empty
            // slot. Assert.Equal on sequences also checks order, so this fixes the order that the
            // sort step below must reverse.
            Assert.Equal(new[] { 101L, 102L }, inventory.MainStore.Slots.List.Where(s => s.ContainsItem).Select(s => s.InventoryItemId));
            Assert.Single(inventory.MainStore.Slots.List, s => s.ContainsChest);
            Assert.Equal("25", inventory.DustQuantity.Value);
            Assert.Equal("3", inventory.KeysQuantity.Value);

            // The sort button: the rarer boots go first.
            inventory.OnSort();
            // Until returns as soon as the request is recorded. The five frames after it run
            // before the slots are read again, so the assertion sees the client after the reorder
            // rather than at the moment the request went out.
            session.Until(() => session.Server.Requests.Any(r => r.Method == "Inventory.Reorder"));
            session.Frames(5);
            // After the sort the same two items come back as 102 then 101, which is the reverse of
            // the order asserted before OnSort.
            Assert.Equal(new[] { 102L, 101L }, inventory.MainStore.Slots.List.Where(s => s.ContainsItem).Select(s => s.InventoryItemId));

            // The helmet, picked in the store, goes on the hero.
            inventory.MainStore.Slots.List.First(s => s.InventoryItemId == 101).OnSelect();
            // The frames after OnSelect come before OnUse so that ItemInfoContext already shows
            // the picked helmet and acts on it.
            session.Frames(3);
            inventory.ItemInfoContext.OnUse();
            session.Until(() => session.Server.Requests.Any(r => r.Method == "Inventory.MoveItemToActiveSlot"));
            session.Frames(5);
            // Slot 2 is what the server gives for a worn item here. The fact where the server
            // refuses the same move expects slot 11 instead, the store slot the helmet started in.
            using (var user = AppModel.ReadUser())
                Assert.Equal(2, user.Inventory.GetInventoryItem(101).InventoryItemInfo.SlotId);
            Assert.Contains(inventory.LeftSlots.List.Concat(inventory.RightSlots.List), s => s.InventoryItemId == 101);
            // The JsonNode at this path is cast to int, so the fact fails if the server stored no
            // slot for the item or stored some other value.
            Assert.Equal(2, (int)session.Server.State.GameData["vn"]["it"]["101"]["ri"]["s"]);

            // The chest in the store opens into its item (InventoryChestInfoContext).
            inventory.MainStore.Slots.List.First(s => s.ContainsChest).OnSelect();
            session.Frames(3);
            // OnOpen acts on the chest picked at the slot above; once the unseal request is
            // answered, the store holds item 103 in the chest's place.
            inventory.ChestInfoContext.OnOpen();
            session.Until(() => session.Server.Requests.Any(r => r.Method == "Inventory.UnsealItem"));
            session.Frames(5);
            Assert.Contains(inventory.MainStore.Slots.List, s => s.InventoryItemId == 103 && s.ContainsItem);

            // The chest's helmet replaces the worn one.
            inventory.MainStore.Slots.List.First(s => s.InventoryItemId == 103).OnSelect();
            session.Frames(3);
            // The flag must be true before OnReplace is called, because helmet 101 is already worn
            // in the same group; the swap then puts 103 on and sends 101 back to the store.
            Assert.True(inventory.ItemInfoContext.ShowSameGroupPutOnItem);
            inventory.ItemInfoContext.OnReplace();
            session.Until(() => session.Server.Requests.Any(r => r.Method == "Inventory.SwapItems"));
            session.Frames(5);
            Assert.Contains(inventory.LeftSlots.List.Concat(inventory.RightSlots.List), s => s.InventoryItemId == 103);
            Assert.Contains(inventory.MainStore.Slots.List, s => s.InventoryItemId == 101);

            // Then it comes off into the store's free slot.
            inventory.LeftSlots.List.Concat(inventory.RightSlots.List).First(s => s.InventoryItemId == 103).OnSelect();
            session.Frames(3);
            // OnTakeOff acts on 103, picked among the worn slots at the line above, and the
            // asserts after it expect the helmet back in the store.
            inventory.ItemInfoContext.OnTakeOff();
            session.Until(() => session.Server.Requests.Any(r => r.Method == "Inventory.MoveItemFromActiveSlot"));
            session.Frames(5);
            Assert.Contains(inventory.MainStore.Slots.List, s => s.InventoryItemId == 103);
        }));
        /// <summary>
        /// The two appended strings let the chest's text carry readable troop names. The second
        /// lambda gives the chest a one-element group list before the fact runs, and the text must
        /// end with the matching name.
        /// </summary>
        [Fact]
        public void ChestInfoNamesTheTroopGroupsItActsOn() => Isolated.Run(() => LoggedIn.Run(session =>
        {
            ((LocalizerWrapper)Localizer.Instance).AppendStrings(new Dictionary<string, string>
                { { "forms-common-troopsOrderIdArmoured", "Armoured" }, { "forms-common-troopsOrderIdArtillery", "Artillery" } });
            var inventory = session.OpenForm<MilitaryUserInfoContext>(FormType.CurrentUserInfoForm).CharacterInventory;
            inventory.MainStore.Slots.List.First(s => s.ContainsChest).OnSelect();
            session.Frames(3);
            // EndsWith rather than Equal, so any text the chest info puts before the troop group's
            // name does not matter.
            Assert.EndsWith("Armoured", inventory.ChestInfoContext.ContainedItems.Value);
        }, state => state.GameData["vn"]["sd"]["103"]["g"] = new JsonArray(4))); // the chest acts on armoured troops

        /// <summary>
        /// Dust goes from 25 at login to 15 after the upgrade, a price of 10. Both the bound text
        /// and the server's dust value are checked. Money is 4000 once the store slot is bought.
        /// </summary>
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
            // The confirmation popup comes from the upgrade button; Act calls its OnAction on the
            // popup's context, as the button's binding would.
            Act(LoggedIn.Opened<IPopupState>(p => p.Type == PopupType.InventoryActionConfirmationPopup && p.IsOpened), "OnAction");
            session.Until(() => session.Server.Requests.Any(r => r.Method == "Inventory.UpgradeItem"));
            session.Frames(3);
            Assert.Equal("15", inventory.DustQuantity.Value);
            Assert.Equal(15, (double)session.Server.State.GameData["vn"]["d"]);

            // The locked store slot offers its unlock (InventorySlotsUnlockPopup), paid in money.
            inventory.MainStore.Slots.List.First(s => s.Locked).OnSelect();
            var unlock = session.OpenPopup<InventorySlotsUnlockPopupContext>(PopupType.InventorySlotsUnlockPopup);
            // CanBuy has to be true for the user's money, or OnBuy would not send the purchase
            // that the next wait depends on.
            Assert.True(unlock.CanBuy);
            unlock.OnBuy();
            session.Until(() => session.Server.Requests.Any(r => r.Method == "Inventory.BuyStorageSlots"));
            session.Frames(3);
            // Any returns false only when no locked slot is left, so the purchase must unlock
            // every locked store slot at once.
            Assert.False(inventory.MainStore.Slots.List.Any(s => s.Locked));
            using (var user = AppModel.ReadUser())
                Assert.Equal(4000, user.Resources.Raw.Money);

            // A chest's key is bought from its popup (InventoryChestInfoContext.OnBuyKey).
            var key = session.OpenPopup<InventoryKeyBuyingPopupContext>(PopupType.InventoryKeyBuyingPopup, HeroScreens.Key());
            // The popup is opened with the same state that HeroScreens.Key gives the screen list,
            // so both paths use one key type.
            Assert.Equal(2, key.KeysQuantity.Value);
            key.OnBuy();
            session.Frames(3);
            // The purchase confirmation has to be accepted through OnOkClick before any black
            // market request is made; the wait below matches the request by a fragment of its JSON
            // body.
            Act(LoggedIn.Opened<IPopupState>(p => p.Type == PopupType.PurchaseConfirmationPopup && p.IsOpened), "OnOkClick");
            // The black market's area answers the purchase.
            session.Until(() => session.Server.Requests.Any(r => r.Method == "BlackMarket.BuyItem" && r.Body.Contains("\"i\":2500")));
        }));

        /// <summary>
        /// The choice of the second hero in the list is checked in the user model, where the
        /// character type becomes 2 and item 902 has a count of 0, and in the form, which shows the
        /// new name and hides its use button.
        /// </summary>
        [Fact]
        public void ChoosesAnotherHero() => Isolated.Run(() => LoggedIn.Run(session =>
        {
            // The profile's change-hero button (CharacterInventoryContext.OnChangeCharacter).
            var form = session.OpenForm<MilitaryUserInfoContext>(FormType.CurrentUserInfoForm);
            form.CharacterInventory.OnChangeCharacter();
            session.Frames(3);
            // The choose form is opened by the inventory's change button, not by the session
            // helper, so its context is found among the opened forms and cast to the Military
            // type.
            var choose = (MilitaryChooseCharacterFormContext)ContextOf(LoggedIn.Opened<IFormState>(f => f.Type == FormType.ChooseCharacterForm && f.IsOpened));
            Assert.Equal(3, choose.Characters.List.Count);
            Assert.Equal("Sergeant", choose.Name.Value);
            Assert.Equal(1, choose.Quantity.Value);

            // Index 1 is the second of the three listed heroes; the model's CharacterTypeId 2
            // afterwards is the one it stands for.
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
        /// At the start, slot 1 holds a gem, slot 3 is locked and slot 2 is free. Gem 201 then
        /// fills slot 2, so clicking 202 opens bonuses instead of activation. Slot 1 is emptied by
        /// extraction, 202 is crafted into a level-2 gem of type 301, and the locked gem 203 moves
        /// the form to its info tab.
        /// </summary>
        [Fact]
        public void GemWorkshopActivatesCraftsAndExtractsGems() => Isolated.Run(() => LoggedIn.Run(session =>
        {
            // The gem laboratory's building opens the workshop on its activation tab.
            using (var user = AppModel.ReadUser())
                AppViewModel.Forms.OpenBuilding(new UserRef<SceneObject>(user, user.Sector.GetBuildingByType(151)));
            // OpenBuilding only starts the opening; the form is looked up among the opened forms
            // after these frames.
            session.Frames(5);
            var gems = (MilitaryGemsFormContext)ContextOf(LoggedIn.Opened<IFormState>(f => f.Type == FormType.GemsForm && f.IsOpened));
            Assert.Equal((int)GemsFormContext.Tab.Activation, gems.TabIndex.Value);
            Assert.True(gems.GemsActivationControl.GemSlot1.GemInserted);
            Assert.True(gems.GemsActivationControl.GemSlot3.SlotLocked);
            var storage = gems.GemsStorageControl.CollectionGemsItems.List;
            // At least three stored gems are needed because the steps below click 201, 202 and 203
            // by id.
            Assert.True(storage.Count >= 3);

            // A stored gem goes into the free slot (ActivateGemPopup).
            storage.First(g => g.GemControl.Id == 201).OnClick();
            // Opened runs its own frames before it looks the popup up, so no session.Frames call
            // is needed between the click and this line.
            var activate = Opened<ActivateGemPopupContext>(PopupType.ActivateGemPopup);
            activate.Click();
            session.Until(() => session.Server.Requests.Any(r => r.Method == "ActivateGem"));
            session.Frames(3);
            // Slot 2 was the only free one, since slot 1 held a gem and slot 3 was locked, so the
            // activated gem must show there.
            Assert.True(gems.GemsActivationControl.GemSlot2.GemInserted);

            // With no free slot left, a stored gem shows its bonuses (GemBonusesPopup).
            storage.First(g => g.GemControl.Id == 202).OnClick();
            session.Frames(3);
            var bonuses = (GemBonusesPopupContext)ContextOf(LoggedIn.Opened<IPopupState>(p => p.Type == PopupType.GemBonusesPopup && p.IsOpened));
            Assert.Equal(1, bonuses.CurrentState.GemLevel);
            bonuses.OnClose();

            // The first slot's low gem comes out free (ExtractGemPopup).
            Invoke(gems.GemsActivationControl.GemSlot1, "OnClick");
            var extract = Opened<ExtractGemPopupContext>(PopupType.ExtractGemPopup);
            extract.Extractors.List.First().Click();
            session.Until(() => session.Server.Requests.Any(r => r.Method == "BreakGem"));
            session.Frames(3);
            Assert.False(gems.GemsActivationControl.GemSlot1.GemInserted);

            // The crafting tab merges two alike gems into one of the next level.
            gems.TabIndex.Set((int)GemsFormContext.Tab.Crafting);
            session.Frames(3);
            gems.GemsStorageControl.CollectionGemsItems.List.First(g => g.GemControl.Id == 202).OnClick();
            var crafting = (MilitaryGemsCraftingControlContext)gems.GemsCraftingControl.Value;
            // Clicking gem 202 on the crafting tab fills the crafting control with two gems, and
            // the craft button needs both to merge them into one.
            Assert.Equal(2, crafting.InsertedGemsCount.Value);
            Invoke(crafting, "OnButtonCraftClick");
            session.Until(() => session.Server.Requests.Any(r => r.Method == "UpgradeGem"));
            session.Frames(3);
            using (var user = AppModel.ReadUser())
                Assert.Contains(user.Gem.Gems, g => g.TypeId == 301 && g.Level == 2);

            // A gem above the laboratory's level is locked for crafting (CraftLockedGemPopup).
            gems.GemsStorageControl.CollectionGemsItems.List.First(g => g.GemControl.Id == 203).OnClick();
            Opened<CraftLockedGemPopupContext>(PopupType.CraftLockedGemPopup).Click();
            session.Frames(5);
            // The context is looked up again instead of reusing the old one, so the tab asserted
            // is the one of whatever GemsForm is open after the popup's action.
            gems = (MilitaryGemsFormContext)ContextOf(LoggedIn.Opened<IFormState>(f => f.Type == FormType.GemsForm && f.IsOpened));
            Assert.Equal((int)GemsFormContext.Tab.Info, gems.TabIndex.Value);
        }));

        /// <summary>
        /// The form is opened with a state that picks the crafting tab; opening the chest then
        /// leads back to the activation tab through the chest popup's lab button.
        /// </summary>
        [Fact]
        public void OpensAGemChestFromTheGemStorage() => Isolated.Run(() => LoggedIn.Run(session =>
        {
            // A quest's step opens the workshop on its crafting tab (QuestTransferBaseContext).
            var gems = session.OpenForm<MilitaryGemsFormContext>(FormType.GemsForm, new GemsFormContext.State { TabToOpen = GemsFormContext.Tab.Crafting });
            // The chest is found by its trophy type, not by an id, because it sits in the gem
            // storage list together with the gems.
            gems.GemsStorageControl.CollectionGemsItems.List.First(g => g.TrophyType.Value == (int)Trophies.Types.GemChest).OnClick();
            session.Frames(3);
            // The alert's first button confirms opening the chest; ActivateItem is sent only after
            // it.
            Act(LoggedIn.Opened<IPopupState>(p => p.Type == PopupType.AlertPopup && p.IsOpened), "FirstButtonClickCallback");
            session.Until(() => session.Server.Requests.Any(r => r.Method == "BlackMarket.ActivateItem"));
            var chest = Opened<OpenGemChestPopupContext>(PopupType.OpenGemChestPopup);
            Assert.Equal(2, chest.Gems.List.Count);
            using (var user = AppModel.ReadUser())
            {
                Assert.Equal(0, user.BlackMarket.GetItemsCount(400));
                // Six gems in the model count the two from the chest as well, while item 400 in
                // the black market, checked just above, is down to 0.
                Assert.Equal(6, user.Gem.Gems.Count);
            }
            chest.OpenGemsLab();
            session.Frames(5);
            // The form is cast to its base GemsFormContext here, since only TabIndex is read.
            Assert.Equal((int)GemsFormContext.Tab.Activation, ((GemsFormContext)ContextOf(LoggedIn.Opened<IFormState>(f => f.Type == FormType.GemsForm && f.IsOpened))).TabIndex.Value);
        }));

        /// <summary>
        /// After the chest is used, its popup lists two gems, offers the black market, and the
        /// chest is gone from the misc tab's chest list.
        /// </summary>
        [Fact]
        public void MyItemsListsOwnedItemsAndUsesAGemChest() => Isolated.Run(() => LoggedIn.Run(session =>
        {
            // The main scene's items button (MyItemsButtonContext) with no active item.
            var form = session.OpenForm<MyItemsBaseContext>(FormType.MyItemsForm, new MyItemsBaseContext.State(Categories.MiscItems));
            // The misc tab, as the user picks it.
            form.RootTabs.Tabs.TabIndex.Set((int)MyItemsBaseContext.FormTab.Misc);
            session.Frames(3);
            // The tab is read back through the Index that the Set above changed, so a tab switch
            // that did not take would show up in the asserts below.
            var misc = form.RootTabs.Tabs[form.RootTabs.Tabs.Index];
            // List reads the InventoryKeys field of the misc tab by reflection; two entries are
            // expected there.
            Assert.Equal(2, List(misc, "InventoryKeys").Count());
            // Single fails if the misc tab lists no gem chest or more than one, so exactly one
            // chest is used below.
            var chest = (BlackMarketGemChestRemovalItemContext)List(misc, "GemChestsCollection").Single();

            chest.UseItemAtOnce();
            session.Frames(3);
            Act(LoggedIn.Opened<IPopupState>(p => p.Type == PopupType.AlertPopup && p.IsOpened), "FirstButtonClickCallback");
            session.Until(() => session.Server.Requests.Any(r => r.Method == "BlackMarket.ActivateItem"));
            var opened = Opened<OpenGemChestPopupContext>(PopupType.OpenGemChestPopup);
            Assert.Equal(2, opened.Gems.List.Count);
            Assert.True(opened.GoToBlackMarketShow);
            session.Frames(3);
            // The list is read after three more frames, so the removed chest has had time to leave
            // the misc tab.
            Assert.Empty(List(misc, "GemChestsCollection"));
        }));

        /// <summary>
        /// Improving skill 702 takes the points from 3 to 2 and sets its finish time. Then the
        /// change mode discards a point of 701, which brings the points back to 3, leaves that
        /// skill at level 1, takes the money to 4000 and closes the change mode.
        /// </summary>
        [Fact]
        public void SkillTreeImprovesASkillAndDiscardsPoints() => Isolated.Run(() => LoggedIn.Run(session =>
        {
            // The skill point center's building opens the skill tree (ObeliskForm).
            using (var user = AppModel.ReadUser())
                AppViewModel.Forms.OpenBuilding(new UserRef<SceneObject>(user, user.Sector.GetBuildingByType(144)));
            session.Frames(5);
            var obelisk = (ObeliskContext)ContextOf(LoggedIn.Opened<IFormState>(f => f.Type == FormType.ObeliskForm && f.IsOpened));
            // Skill tree rows also hold empty cells, whose Type is null, so only cells with a type
            // are kept; three are expected.
            var skills = new System.Collections.Generic.List<SkillsItemContext>();
            foreach (var row in obelisk.SkillTreeRows)
                skills.AddRange(row.Where(c => c.Type != null));
            Assert.Equal(3, skills.Count);
            Assert.True(obelisk.EnableChangeButton);

            // A skill's cell shows its details (SkillInfoPopup), whose button improves it.
            skills.First(c => c.Type.Id == 702).OnOpenCallback();
            session.Frames(3);
            // The popup's button is reached by reflection through Act, calling OnClick on the
            // popup's context.
            Act(LoggedIn.Opened<IPopupState>(p => p.Type == PopupType.SkillInfoPopup && p.IsOpened), "OnClick");
            session.Until(() => session.Server.Requests.Any(r => r.Method == "ImproveSkill"));
            session.Frames(3);
            using (var user = AppModel.ReadUser())
            {
                Assert.Equal(2, user.Skills.Points);
                Assert.NotNull(user.Skills[702].ConstructionInfo.ConstructionFinishTime);
            }

            // The change mode takes points back from a learnt skill, for money.
            obelisk.OnChange();
            // OnDiscard only marks the cell; nothing is sent until OnApply, and the wait below is
            // for that request.
            skills.First(c => c.Type.Id == 701).OnDiscard();
            obelisk.OnApply();
            session.Until(() => session.Server.Requests.Any(r => r.Method == "DiscardPoints"));
            session.Frames(3);
            using (var user = AppModel.ReadUser())
            {
                Assert.Equal(3, user.Skills.Points);
                Assert.Equal(1, user.Skills[701].ConstructionInfo.Level);
                Assert.Equal(4000, user.Resources.Raw.Money);
            }
            Assert.False(obelisk.ChangeModeEnabled);
        }));

        /// <summary>
        /// Jade goes from 100 to 90 when the abilities are activated, a price of 10. Two hits kill
        /// the monster with 65 points; the reward's refresh brings monster 2 and clears the killed
        /// flag, and no error may be logged at any step.
        /// </summary>
        [Fact]
        public void DragonShowsItsAbilitiesActivatesThemAndFights() => Isolated.Run(() => LoggedIn.Run(session =>
        {
            // A tap on the robot in the sector opens its form.
            var dragon = Robot(session);
            // The tabs are indexed by the Tab enum's values, so this cast relies on the info tab's
            // place in the list.
            var info = (DragonInfoTabContext)dragon.Tabs[(int)DragonInfoContext.Tab.Info];
            Assert.Equal("100", info.UserDragonResources.Jade.Value.Value);
            Assert.False(info.HasSelectedAbility);

            // Its abilities button opens the selection (DragonAbilitiesSelectForm).
            info.OnSelectAbilities();
            session.Frames(3);
            var select = (DragonAbilitiesSelectContext)ContextOf(LoggedIn.Opened<IFormState>(f => f.Type == FormType.DragonAbilitiesSelectForm && f.IsOpened));
            // Both listed abilities are selected in turn; OrderBy in the check below makes the
            // order in which they are saved irrelevant.
            Assert.Equal(2, select.SimpleAbilities.List.Count);
            foreach (var ability in select.SimpleAbilities.List)
                ability.OnSelectCallback();
            select.OnSaveChanges();
            session.Until(() => session.Server.Requests.Any(r => r.Method == "Dragon.SaveAbilities"));
            session.Frames(5);
            Assert.True(info.HasSelectedAbility);
            using (var user = AppModel.ReadUser())
                Assert.Equal(new[] { 801, 802 }, user.Dragon.SelectedAbilities.OrderBy(i => i));

            // The info tab's button activates them, for jade.
            info.OnActivateDragon();
            session.Until(() => session.Server.Requests.Any(r => r.Method == "Dragon.ActivateAbilities"));
            session.Frames(5);
            Assert.True(info.DragonIsActive);
            Assert.Equal("90", info.UserDragonResources.Jade.Value.Value);

            // The battle tab: two hits kill the monster; its reward brings the next one.
            dragon.Tabs.Index = (int)DragonInfoContext.Tab.Battle;
            session.Frames(3);
            // The battle tab's context is read only after the tab is selected and frames have run.
            var battle = (DragonBattleContext)dragon.Tabs[(int)DragonInfoContext.Tab.Battle];
            battle.OnHit();
            battle.OnHit();
            session.Frames(3);
            Assert.True(battle.IsKilled);
            // After two hits the battle shows 65 points and the monster is marked killed.
            Assert.Equal(65, battle.Points.Value);
            battle.OnGetReward();
            session.Until(() => session.Server.Requests.Any(r => r.Method == "Dragon.RefreshMonster"));
            session.Frames(5);
            Assert.False(battle.IsKilled);
            using (var user = AppModel.ReadUser())
                Assert.Equal(2, user.Dragon.MonsterId);
            // session.Errors collects errors logged during the fact, so the whole robot flow must
            // run without one.
            Assert.Empty(session.Errors);
        }));

        /// <summary>
        /// The second lambda raises the second stored ability to level 2 before the fact runs.
        /// After saving, 801 is still at level 1 and 802 at level 2, so the save must keep each
        /// ability's own level and not reset it.
        /// </summary>
        [Fact]
        public void DragonKeepsTheSavedAbilitiesAtTheirLevels() => Isolated.Run(() => LoggedIn.Run(session =>
        {
            var select = session.OpenForm<DragonAbilitiesSelectContext>(FormType.DragonAbilitiesSelectForm, new DragonAbilitiesSelectContext.State());
            foreach (var ability in select.SimpleAbilities.List)
                ability.OnSelectCallback();
            select.OnSaveChanges();
            session.Until(() => session.Server.Requests.Any(r => r.Method == "Dragon.SaveAbilities"));
            session.Frames(5);
            using (var user = AppModel.ReadUser())
            {
                Assert.Equal(1, user.Dragon.SelectedAbilitiesLevelById[801]);
                Assert.Equal(2, user.Dragon.SelectedAbilitiesLevelById[802]);
            }
            Assert.Empty(session.Errors);
        }, state => state.GameData["dr"]["a"][1]["c"]["l"] = 2)); // the second ability at level 2

        /// <summary>
        /// The research takes the robot's points from 50 to 40, a price of 10, and cancelling
        /// returns all 10.
        /// </summary>
        [Fact]
        public void DragonAbilityDetailsResearchTheNextLevelAndCancelIt() => Isolated.Run(() => LoggedIn.Run(session =>
        {
            // The abilities tree's cell opens the ability's details (DragonAbilityInfoForm).
            var dragon = Robot(session);
            // Unlike the skill tree, every cell of the abilities tree rows is collected without a
            // null filter, and the one for 801 is picked by its id.
            dragon.Tabs.Index = (int)DragonInfoContext.Tab.AbilitiesTree;
            session.Frames(3);
            var tree = (DragonAbilitiesTreeContext)dragon.Tabs[(int)DragonInfoContext.Tab.AbilitiesTree];
            var cells = new System.Collections.Generic.List<DragonAbilitiesTreeItemContext>();
            foreach (var row in tree.AbilitiesTreeRows)
                cells.AddRange(row);
            cells.First(c => c.AbilityId.Value == 801).OnOpenCallback();
            session.Frames(3);
            var details = (DragonAbilityInfoContext)ContextOf(LoggedIn.Opened<IFormState>(f => f.Type == FormType.DragonAbilityInfoForm && f.IsOpened));
            // The details show level 1 and an available research before OnBuyClick is called.
            Assert.Equal(1, details.Level.Value);
            Assert.True(details.IsAvailable);

            details.OnBuyClick();
            session.Until(() => session.Server.Requests.Any(r => r.Method == "Dragon.ImproveAbility"));
            session.Frames(3);
            Assert.True(details.InProgress);
            using (var user = AppModel.ReadUser())
                Assert.Equal(40, user.Dragon.Points);

            // Cancelled within its minute, the research gives its price back.
            details.OnCancelClick();
            session.Until(() => session.Server.Requests.Any(r => r.Method == "Dragon.CancelImproveAbility"));
            session.Frames(3);
            Assert.False(details.InProgress);
            using (var user = AppModel.ReadUser())
                Assert.Equal(50, user.Dragon.Points);
            Assert.Empty(session.Errors);
        }));

        /// <summary>
        /// The first OnRename runs with no name typed; the popup must set its alert text and send
        /// no RenameDragon request. The name "Smaug" then has to reach both the info tab and the
        /// server's stored robot data.
        /// </summary>
        [Fact]
        public void RenamesTheDragonAndRefusesAnEmptyName() => Isolated.Run(() => LoggedIn.Run(session =>
        {
            var dragon = Robot(session);
            var info = (DragonInfoTabContext)dragon.Tabs[(int)DragonInfoContext.Tab.Info];
            info.OnChangeName();
            session.Frames(3);
            var rename = (ChangeDragonNamePopupContext)ContextOf(LoggedIn.Opened<IPopupState>(p => p.Type == PopupType.ChangeDragonNamePopup && p.IsOpened));

            // An empty name is the dragon's own (none yet): the popup says so and sends nothing.
            rename.OnRename();
            session.Frames(3);
            Assert.NotNull(rename.AlertText.Value);
            Assert.DoesNotContain(session.Server.Requests, r => r.Method == "RenameDragon");

            rename.NewName.Set("Smaug");
            rename.OnRename();
            session.Until(() => session.Server.Requests.Any(r => r.Method == "RenameDragon"));
            session.Frames(5);
            Assert.Equal("Smaug", info.Name.Value);
            Assert.Equal("Smaug", (string)session.Server.State.GameData["dr"]["n"]);
        }));

        [Fact]
        public void AnEquipRefusedByTheServerIsUndoneAndShown() => Isolated.Run(() => LoggedIn.Run(session =>
        {
            // Rewrite swaps the server's reply for this one method with a fault, while every other
            // reply passes through unchanged.
            session.Server.Rewrite = (method, reply) => method == "Inventory.MoveItemToActiveSlot" ? global::GameServer.Reply.Fault("Slot busy") : reply;
            GlobalEventGameCmdError shown = null;
            System.Action<GlobalEventGameCmdError> show = e => shown = e;
            // The handler is subscribed before OnUse so that the error event cannot be missed, and
            // it is removed once seen so later events do not write into this fact's local.
            StaticEvent.SubscribeSync("test", show);
            var inventory = session.OpenForm<MilitaryUserInfoContext>(FormType.CurrentUserInfoForm).CharacterInventory;
            inventory.MainStore.Slots.List.First(s => s.InventoryItemId == 101).OnSelect();
            session.Frames(3);
            inventory.ItemInfoContext.OnUse();
            session.Until(() => shown != null);
            session.Frames(3);
            StaticEvent.Unsubscribe(show);

            // The fault's message reaches the event unchanged. The helmet is still in store slot
            // 11 and still listed in the store, so a refused equip leaves nothing worn.
            Assert.Equal("Slot busy", shown.FaultDto.Message);
            using (var user = AppModel.ReadUser())
                Assert.Equal(11, user.Inventory.GetInventoryItem(101).InventoryItemInfo.SlotId);
            Assert.Contains(inventory.MainStore.Slots.List, s => s.InventoryItemId == 101);
        }));

        /// <summary>
        /// Each of the three attempts must stop on the client: the same hero raises an alert,
        /// saving with no ability raises an alert, and too few opals open the missing resources
        /// popup. The last assertion checks that none of them sent a request.
        /// </summary>
        [Fact]
        public void SameHeroNoAbilitiesAndTooFewResourcesSendNothing() => Isolated.Run(() => LoggedIn.Run(session =>
        {
            // The hero the user has already.
            var choose = session.OpenForm<MilitaryChooseCharacterFormContext>(FormType.ChooseCharacterForm);
            choose.OnUseItem();
            session.Frames(3);
            Assert.NotNull(LoggedIn.Opened<IPopupState>(p => p.Type == PopupType.AlertPopup && p.IsOpened));
            // Each alert is closed before the next attempt, so the next Opened lookup cannot find
            // the old alert instead of a new one.
            AppViewModel.Alerts.CloseSync(PopupType.AlertPopup);

            // No robot ability picked.
            var select = session.OpenForm<DragonAbilitiesSelectContext>(FormType.DragonAbilitiesSelectForm, new DragonAbilitiesSelectContext.State());
            select.OnSaveChanges();
            session.Frames(3);
            Assert.NotNull(LoggedIn.Opened<IPopupState>(p => p.Type == PopupType.AlertPopup && p.IsOpened));
            AppViewModel.Alerts.CloseSync(PopupType.AlertPopup);

            // Too few opals for the drill's research: the missing resources are offered instead.
            var details = session.OpenForm<DragonAbilityInfoContext>(FormType.DragonAbilityInfoForm, new DragonAbilityInfoContext.State { TypeId = 803 });
            details.OnBuyClick();
            session.Frames(3);
            // OpenedPopupType is checked instead of an opened popup view because this step opens a
            // different popup type, not an alert.
            Assert.Equal(PopupType.MissingResourcesAdvancedPopup, AppViewModel.Popups.OpenedPopupType);

            // Both hero-change method names are checked, and the "Dragon." prefix covers every
            // robot request made in these facts.
            Assert.DoesNotContain(session.Server.Requests, r => r.Method == "SetRaceAndGender" || r.Method == "SetRaceAndGenderEx" || r.Method.StartsWith("Dragon."));
        }));

        /// <summary>
        /// The robot's form, opened by a tap on the robot's slot in the sector.
        /// </summary>
        private static DragonInfoContext Robot(LoggedIn session)
        {
            ((MilitarySectorContext)((MilitaryMainSceneContext)AppViewModel<MainSceneManager>.Impl.Context).Sector)[53].Context.Value.Click();
            // Four frames let the tapped slot open the robot's form before it is looked up among
            // the opened forms.
            session.Frames(4);
            return (DragonInfoContext)ContextOf(LoggedIn.Opened<IFormState>(f => f.Type == FormType.DragonInfoForm && f.IsOpened));
        }

        /// <summary>
        /// A command as its button's binding calls it, on the context of the view.
        /// </summary>
        private static void Act(object view, string command)
        {
            var context = ContextOf(view);
            // GetMethod with no flags finds only public instance and static methods. The command
            // must take no parameters, since it is invoked with null; an exception it throws comes
            // out wrapped in a TargetInvocationException.
            context.GetType().GetMethod(command).Invoke(context, null);
        }

        private static TContext Opened<TContext>(PopupType type)
        {
            // The frames run through Program rather than the session, which lets this helper stay
            // static and be called with no session.
            Program.RunFrames(3, null, 30);
            return (TContext)ContextOf(LoggedIn.Opened<IPopupState>(p => p.Type == type && p.IsOpened));
        }

        private static void Invoke(object context, string method)
        {
            // The flags add non-public methods but leave out static ones. A missing name gives a
            // null MethodInfo and a NullReferenceException.
            context.GetType().GetMethod(method, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic).Invoke(context, null);
        }

        private static System.Collections.Generic.IEnumerable<object> List(object context, string field)
        {
            // The field is read twice, once to get its type's List property and once as the object
            // that property is read from. Its List value must implement IEnumerable, and
            // Cast<object> yields its items untyped.
            return ((System.Collections.IEnumerable)context.GetType().GetField(field).GetValue(context).GetType().GetProperty("List").GetValue(context.GetType().GetField(field).GetValue(context))).Cast<object>();
        }

        private static object ContextOf(object view)
        {
            Assert.NotNull(view);
            // Several public properties can be named Context when a derived view hides the base
            // one with new. The first non-null one is taken; First throws if every one of them is
            // null.
            return view.GetType().GetProperties().Where(p => p.Name == "Context").Select(p => p.GetValue(view)).First(c => c != null);
        }
    }
}
