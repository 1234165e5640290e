/*
 * Drives the logged-in Military client through city jobs the way a player would: it taps sector
 * slots, opens forms and popups, and invokes their commands, then checks the user model, the
 * server's recorded requests and its game data. Each test wraps its body in Isolated.Run and the
 * private Run, which starts LoggedIn.Run, optionally lets a prepare callback edit the server state
 * before login, and counts logged TryRefresh failures in session.Errors. Tap, Shown, Popup and
 * ContextOf find the opened view by its form or popup type and take its Context property by
 * reflection, while Command calls a named handler by reflection. Actions are followed by
 * session.Frames or Answered, because the screens and the server's replies only settle over
 * frames; Answered waits for the named request and then ten more frames. Only after that do
 * assertions read the model through AppModel.ReadUser.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Text.Json.Nodes;
using Assets.Core.Dependencies.Logging;
using Assets.Core.Model;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Effects;
using Assets.Core.Model.Gameplay.Map;
using Assets.Core.Model.Gameplay.Troops;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Navigation;
using Assets.Mobile.ViewModel.Base.Forms.Boost;
using Assets.Mobile.ViewModel.Base.Forms.BuildingInfo;
using Assets.Mobile.ViewModel.Base.Forms.BuildingLevelsInfo;
using Assets.Mobile.ViewModel.Base.Forms.BuildingShop;
using Assets.Mobile.ViewModel.Base.Managers;
using Assets.Mobile.ViewModel.Base.Popups;
using Assets.Mobile.ViewModel.Base.Forms.TechInfo;
using Assets.Mobile.ViewModel.Base.Forms.UnitInfo;
using Assets.Mobile.ViewModel.Base.Forms.Bunker;
using Assets.Mobile.ViewModel.Base.Forms.Bioreactor;
using Assets.Mobile.ViewModel.Base.Forms.TroopsSending;
using Assets.Mobile.ViewModel.Base.Forms.CommandCenter;
using Assets.Mobile.ViewModel.Base.Forms.CommandCenter.TroopsInSector;
using Assets.Mobile.ViewModel.Base.Forms.TroopsInfo;
using Assets.Mobile.ViewModel.Military.Forms.CommandCenter;
using Assets.Mobile.ViewModel.Military.Forms.Hospital;
using Assets.Mobile.ViewModel.Military.Forms.BuildingShop;
using Assets.Mobile.ViewModel.Military.Forms.ExternalBuildings;
using Assets.Mobile.ViewModel.Military.Forms.ScientificCenter;
using Assets.Mobile.ViewModel.Military.Forms.UnitShop;
using Assets.Mobile.ViewModel.Military.Controls.MainScene;
using Assets.Mobile.ViewModel.Military.Controls.MainScene.Sector;
using Assets.Mobile.ViewModel.Military.Controls.MainScene.Sector.Buildings;
using Assets.Mobile.ViewModel.Military.Popups;
using Assets.Mobile.ViewModel.Base.Controls.ActionPanel;
using Assets.Mobile.ViewModel.Base.Popups.BuyAndUseItemPopup;
using Assets.Mobile.ViewModel.Military.Controls.ActionPanel;
using Assets.Mobile.Views.Military.Controls;
using Assets.Mobile.Views.Base.Controls.MainScene.Sector;
using Assets.Mobile.Views.Base.Popups;
using Game.Tests.Start;
using Xunit;

namespace Game.Tests.Jobs
{
    /// <summary>
    /// The city's jobs as the Military program runs them after the login: the sector's building
    /// taps, the screens they open and their commands, answered by the game server stand-in.
    /// </summary>
    public class CityTests
    {
        [Fact]
        public void TapABuilding_UpgradesIt() => Isolated.Run(() => Run(session =>
        {
            // Upgrade taps slot 2, presses the info form's action and waits until the Buy request
            // is answered, so the model below already holds the server's reply.
            var info = Upgrade(session, 2); // the uranium mine

            // The read guard is disposed by the using block, so the reads below end before the
            // next frame runs.
            using (var user = AppModel.ReadUser())
            {
                // CurrentState.ObjectRef is resolved against this read and names the level being
                // built (type 102). The money check is the starting 5000 less 600, compared to
                // three decimal places.
                Assert.Equal(102, info.CurrentState.ObjectRef.Get(user).TypeId);
                Assert.True(user.Sector.GetBuilding(2).ConstructionInfo.IsInProgress);
                Assert.Equal(5000 - 600, user.Resources.Raw.Money, 3); // level 2 costs 600
            }
            // Run adds each logged TryRefresh failure to session.Errors, so an empty list means no
            // context refresh failed during the job.
            Assert.Empty(session.Errors);
        }));

        [Fact]
        public void TapABrokenBuilding_RepairsIt() => Isolated.Run(() => Run(session =>
        {
            // The tower sits on slot 10, but the model is read below as building 9: Tap takes a
            // sector slot, while GetBuilding takes the building's own id.
            var tower = Tap<BuildingInfoContext>(session, 10); // the broken guard tower
            Assert.True(tower.BuildingInfo.IsBroken.Value);

            // The same UpgradeObject action that starts an upgrade is expected to send
            // RepairBuilding here, because the building is broken.
            Command(tower.BuildingInfo.UpgradeObject, "OnActionClick");
            Answered(session, "RepairBuilding");

            using (var user = AppModel.ReadUser())
            {
                var building = user.Sector.GetBuilding(9);
                // The repair's duration is its finish time minus its start time (nullable, hence
                // .Value). It must be 60 seconds, compared to whole seconds.
                Assert.Equal(60, (building.ConstructionInfo.ConstructionFinishTime - building.ConstructionInfo.ConstructionStartTime).Value.TotalSeconds, 0);
                Assert.Equal(5000, user.Resources.Raw.Money, 3); // a repair costs nothing
            }
            Assert.Empty(session.Errors);
        }));

        [Fact]
        public void BuildingInfo_OpensItsLevelsTable() => Isolated.Run(() => Run(session =>
        {
            // Both slots must offer the levels table, and each table has two rows.
            foreach (var slotId in new[] { 2, 4 }) // the uranium mine (100 and 200 uranium an hour), the barracks
            {
                var info = Tap<BuildingInfoContext>(session, slotId).BuildingInfo;
                Assert.True(info.IsCanShowInformation.Value); // the "more information" button shows

                info.OnMoreInformationClick();
                // Three frames let the levels form open before Shown looks for it.
                session.Frames(3);

                Assert.Equal(2, Shown<BuildingLevelsInfoContext>(FormType.BuildingLevelsInfoForm).LevelsInfo.Count);
                // The levels form is closed so that the next slot's info form is tapped and
                // checked from a fresh state.
                AppViewModel.Forms.Close();
                session.Frames(3);
            }
            Assert.Empty(session.Errors);
        }));

        [Fact]
        public void SectorClickers_FinishAnUpgradeFree_AndAcknowledgeABuiltOne() => Isolated.Run(() => Run(session =>
        {
            // The info form that Upgrade leaves open is closed so the sector's clickers can be
            // reached and checked.
            Upgrade(session, 2); // the mine's 5 minutes are within the free boost
            AppViewModel.Forms.Close();
            session.Frames(3);
            // Clicker reads the building context's FreeBoostClicker field by reflection. FreeBoost
            // is only expected when the remaining time fits the free boost.
            var mine = Clicker(2);
            Assert.True(mine.FreeBoost.Value);

            mine.OnFreeBoostClick();
            Answered(session, "BuyBoost");
            // The level only changes once the boost reply is applied, so the test polls frames
            // until building 2 reaches level 2.
            session.Until(() => Read(user => user.Sector.GetBuilding(2).Level) == 2);

            // Slot 7 holds building 6. The same OnFreeBoostClick acknowledges a finished build,
            // and what it sends is a scene-manager request rather than BuyBoost.
            var commandCenter = Clicker(7); // built while the player was away
            Assert.True(commandCenter.BuildDone.Value);
            commandCenter.OnFreeBoostClick();
            Answered(session, "SceneManager.ResetBuildingCompleted");
            // Once the acknowledgement is answered, the building no longer shows its completion
            // mark.
            Assert.False(Read(user => user.Sector.GetBuilding(6).GraphicsInfo.ShowCompleted));
            Assert.Empty(session.Errors);
        }));

        [Fact]
        public void TapAnEmptySlot_BuildsANewBuildingFromTheShop() => Isolated.Run(() => Run(session =>
        {
            // Build only presses the shop's action and runs frames, so the test itself waits for
            // the Buy request.
            Build(session, 14, 108); // a warehouse
            Answered(session, "Buy");

            // GetBuildingOnSlot takes the slot id, unlike GetBuilding.
            Assert.Equal(108, Read(user => user.Sector.GetBuildingOnSlot(14).TypeId));
            Assert.Empty(session.Errors);
        }));

        [Fact]
        public void ANewBuildingCancelled_LeavesItsSlotEmpty() => Isolated.Run(() => Run(session =>
        {
            Build(session, 14, 108); // a warehouse, 500 money
            Answered(session, "Buy");
            // The warehouse's 500 is taken from the starting 5000 once Buy is answered.
            Assert.Equal(5000 - 500, Read(user => user.Resources.Raw.Money), 3);

            // The building info form that Build opened is still showing the new building, and its
            // cancel sends CancelBuy.
            Shown<BuildingInfoContext>(FormType.BuildingInfoForm).BuildingInfo.UpgradeObject.OnCancelClick();
            Answered(session, "CancelBuy");

            // After the cancel, slot 14 holds no building and the money is back to 5000.
            Assert.Null(Read(user => user.Sector.GetBuildingOnSlot(14)));
            Assert.Equal(5000, Read(user => user.Resources.Raw.Money), 3); // the stand-in gives back what was paid
            Assert.Empty(session.Errors);
        }));

        [Fact]
        public void AnUpgradeWhileTheWorkerIsBusy_OffersToSpeedUpTheBusyOne() => Isolated.Run(() => Run(session =>
        {
            // The first build occupies the only worker, so the second one cannot start.
            Build(session, 14, 127); // a research center takes the one worker
            Answered(session, "Buy");
            // The second Build never sends Buy. Instead it opens the construction availability
            // popup, found below by its popup type.
            Build(session, 11, 127);
            var busy = Popup<MilitaryConstructionAvailabilityContext>(PopupType.ConstructionAvailabilityPopup);
            // The popup's name is the offered extra worker, and its time left is that of the
            // construction already running.
            Assert.Equal("Builder for a day", busy.Name.Value); // the extra worker it offers
            Assert.NotEmpty(busy.LeftTime.Value); // of the busy one

            // The popup's boost speeds up the running construction on slot 14, not the new one.
            busy.OnBoostClick();
            Answered(session, "BuyBoost");

            // The polling ends once slot 14's building reaches level 1.
            session.Until(() => Read(user => user.Sector.GetBuildingOnSlot(14).Level) == 1); // its last 5 minutes are free
            // A single Buy request proves the second build on slot 11 was never sent.
            Assert.Single(session.Server.Requests, r => r.Method == "Buy");
            Assert.Empty(session.Errors);
        }));

        [Fact]
        public void BoostForm_SpeedsUpAnUpgradeWithAnOwnedItem() => Isolated.Run(() => Run(session =>
        {
            // The headquarters on slot 1 is upgraded first; the returned info form still holds its
            // UpgradeObject.
            var headquarters = Upgrade(session, 1); // 10 minutes

            headquarters.BuildingInfo.UpgradeObject.OnBoostClick();
            session.Frames(3);
            var boost = Shown<BoostContext>(FormType.BoostForm);
            // The gold cost is a display string, so it is compared as text.
            Assert.Equal("5", boost.BoostCost.Value); // in gold, for the 5 minutes past the free ones
            // Single also checks that the boost list holds exactly one item.
            var item = boost.Boosts.List.Single(); // the 1 hour speed-up the user has two of
            item.OnUseItem();
            Answered(session, "BuyBoost");

            session.Until(() => Read(user => user.Sector.GetBuilding(1).Level) == 2);
            // Item 1102 drops from two to one after being used.
            Assert.Equal(1, Read(user => user.BlackMarket.GetItemsCount(1102)));
            // The gold stays at 50, the same figure the action panel test starts from before
            // paying 5, so the item paid for the whole boost.
            Assert.Equal(50, Read(user => user.Resources.Raw.GoldMoney), 3);
            Assert.Empty(session.Errors);
        }));

        [Fact]
        public void ResearchCenter_ShowsItsTechnologyTree() => Isolated.Run(() => Run(session =>
        {
            // Slot 13 opens the research center form.
            var center = Tap<MilitaryScientificCenterContext>(session, 13);

            var technologies = Technologies(center);
            Assert.Equal(new[] { "Ballistics", "Armour plating" }, technologies.Select(e => e.Name.Value));
            // DevelopedLevelsSum counts the researched levels in the first tree: one, for
            // ballistics.
            Assert.Equal(1, center.TechTree1.DevelopedLevelsSum.Value); // ballistics is researched
            Assert.Empty(session.Errors);
        }));

        [Fact]
        public void TechnologyInfo_StartsAResearch_AndCancelsIt() => Isolated.Run(() => Run(session =>
        {
            // Index 1 is armour plating, following the order checked in the tree test.
            Technologies(Tap<MilitaryScientificCenterContext>(session, 13))[1].OnOpenCallback();
            session.Frames(3);
            var armour = Shown<TechInfoContext>(FormType.TechInfoForm);

            armour.OnBuyClick();
            Answered(session, "Buy");
            using (var user = AppModel.ReadUser())
            {
                // Technology 202 is in progress, and its 400 has been taken from the starting
                // 5000.
                Assert.True(user.Technologies[202].ConstructionInfo.IsInProgress);
                Assert.Equal(5000 - 400, user.Resources.Raw.Money, 3);
            }

            armour.OnCancelClick();
            Answered(session, "CancelBuy");
            using (var user = AppModel.ReadUser())
            {
                // The null-conditional treats a technology entry missing after the cancel the same
                // as one not in progress.
                Assert.False(user.Technologies[202]?.ConstructionInfo.IsInProgress ?? false);
                Assert.Equal(5000, user.Resources.Raw.Money, 3); // the stand-in gives back what was paid
            }
            Assert.Empty(session.Errors);
        }));

        [Fact]
        public void Barracks_TrainTroopsInTheUnitShop() => Isolated.Run(() => Run(session =>
        {
            // The barracks clicker's handler is called by its name as it stands, through
            // reflection, because no tap reaches it.
            Command(Sector[4].Context.Value, "OnBarraksClick"); // the barracks' clicker
            session.Frames(4);
            var shop = Shown<MilitaryUnitShopContext>(FormType.UnitShopForm);
            // The shop's selected root tab is cast to the Military tab type to reach its item
            // collection.
            var tab = (MilitaryUnitShopTabContext)shop.RootTabs.Tabs[shop.RootTabs.Tabs.Index];
            // The ids are sorted so the check does not depend on the shop's order.
            Assert.Equal(new[] { 1, 3, 13 }, tab.Collection.List.Select(i => i.Type.Value.Id).OrderBy(id => id)); // the infantry types, the second infantry group's among them
            var infantry = (MilitaryUnitShopItemContext)tab.Collection.List.First(i => i.Type.Value.Id == 1);
            infantry.OnSelectCallback();
            session.Frames(2);
            // Setting the slider value sets the amount; one frame lets the buy context take it
            // before OnBuy.
            shop.BuyContext.SliderSelectorValue.Set(10); // as the slider sets it
            session.Frames(1);
            shop.BuyContext.OnBuy();
            Answered(session, "Buy");

            using (var user = AppModel.ReadUser())
            {
                // The orders of troops group 1 are summed, giving 10. The cost is 10 × 50 = 500.
                Assert.Equal(10, user.Troops.Factory.GetAllOrders((Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info.TroopsGroupId)1).Sum(o => o.TotalCount));
                Assert.Equal(5000 - 10 * 50, user.Resources.Raw.Money, 3);
            }
            Assert.Empty(session.Errors);
        }));

        [Fact]
        public void TechnologyInfo_OpensTheUnitItUnlocks() => Isolated.Run(() => Run(session =>
        {
            Technologies(Tap<MilitaryScientificCenterContext>(session, 13))[0].OnOpenCallback();
            session.Frames(3);
            var ballistics = Shown<TechInfoContext>(FormType.TechInfoForm);
            // ShowDepended being true means the technology unlocks a unit, whose link is opened
            // next.
            Assert.True(ballistics.ShowDepended.Value);

            // Four frames let the unit info form replace the technology form.
            ballistics.DependedUnit.OnOpenRelated();
            session.Frames(4);

            var grenadier = Shown<UnitInfoContext>(FormType.UnitInfoForm);
            Assert.Equal("Grenadier", grenadier.Name.Value);
            Assert.Empty(session.Errors);
        }));

        [Fact]
        public void CommandCenter_ShowsTheTroops_AndOpensThoseInTheSector() => Isolated.Run(() => Run(session =>
        {
            // Slot 7 opens the command center form.
            var center = Tap<MilitaryCommandCenterContext>(session, 7);
            Assert.Equal("Command center", center.TitleText.Value);
            // The garrison count is text: 20 + 5 in the sector plus 30 in the bunker gives "55".
            Assert.Equal("55", center.CastleGarrisonCount.Value); // 20 infantry and 5 armoured, 30 infantry in the bunker

            // Setting Tabs.Index switches tabs, and three frames let the troops-in-sector tab
            // fill.
            center.Tabs.Index = (int)CommandCenterContext.Tab.TroopsInSector;
            session.Frames(3);
            var inSector = (TroopsInSectorContext)center.Tabs[center.Tabs.Index];
            // Three rows are expected: own, allied and bunkered troops.
            Assert.Equal(3, inSector.TroopsInSectorList.Count); // own, allied and bunkered troops
            inSector.TroopsInSectorList.List.First().OnOpenCallback();
            session.Frames(4);

            var troops = Shown<TroopsInfoContext>(FormType.TroopsInfo);
            // The first row is the player's own 25 troops: 20 infantry and 5 armoured.
            Assert.Equal(25, troops.TroopsInfo.TotalTroopsAmount);
            Assert.Empty(session.Errors);
        }));

        [Fact]
        public void Bunker_HidesTheSectorsTroops() => Isolated.Run(() => Run(session =>
        {
            // Slot 12 opens the bunker form; it shows its send button because the sector has
            // troops.
            var bunker = Tap<BunkerContext>(session, 12);
            Assert.True(bunker.TroopsInSectorExistance.Value);

            bunker.OnClickSendToBunker();
            session.Frames(4);
            var sending = Shown<MilitaryTroopsSendingContext>(FormType.TroopsSendingForm);
            // This flow runs 30 frames after the sending form opens, before the sector troops are
            // selected.
            session.Frames(30);
            sending.Selection.ClickSelectSectorTroops();
            session.Frames(2);
            sending.OnClickSendTroops();
            Answered(session, "SendUnit");

            using (var user = AppModel.ReadUser())
            {
                // The sector's own troops drop to zero, and a single unit moves with the bunker
                // order.
                Assert.Equal(0, user.Troops.Get().Capacity()); // all 25 on their way to the bunker
                Assert.Single(user.Units.GetUnits(UnitFilterTypeId.Troops, UnitFilterStateId.Moving, UnitFilterOwnerId.ThisUser, TroopsOrderId.Bunker));
            }

            // Troops sent once more, with the stand-in's own march to the bunker among its units.
            Tap<BunkerContext>(session, 12).OnClickReturnFromBunker();
            // The sending form is found again because the return opened a new one.
            session.Frames(4);
            sending = Shown<MilitaryTroopsSendingContext>(FormType.TroopsSendingForm);
            sending.Selection.ClickSelectSectorTroops();
            session.Frames(2);
            sending.OnClickSendTroops();
            // Answered cannot be used here: Sent already finds the first SendUnit and would return
            // at once. The test instead waits for a second SendUnit request and then runs the
            // answer's frames.
            session.Until(() => session.Server.Requests.Count(r => r.Method == "SendUnit") == 2);
            session.Frames(10);
            // The server's GameData is read under its State.Sync lock. The test expects 30 at the
            // given path of the single unit entry that carries an "sb" key.
            lock (session.Server.State.Sync) // answered: the bunker's 30 move back
                Assert.Equal(30, (int)session.Server.State.GameData["wd"]["u"].AsArray().Single(u => u["sb"] != null)["pt"]["t"]["t"]["1"]);
            Assert.Empty(session.Errors);
        }));

        [Fact]
        public void Bunker_ReturnsItsTroopsToTheSector() => Isolated.Run(() => Run(session =>
        {
            // The prepare callback adds an arrived unit with 3 troops of type 5, which the client
            // merges into the bunker. Returning from the bunker therefore sends 30 + 3.
            Tap<BunkerContext>(session, 12).OnClickReturnFromBunker(); // 30 infantry, and the 3 armoured hidden since
            session.Frames(4);
            var sending = Shown<MilitaryTroopsSendingContext>(FormType.TroopsSendingForm);
            // Here the selection's sector list holds the bunker's troops, so the same call picks
            // them.
            sending.Selection.ClickSelectSectorTroops(); // the form's one list is the bunker's
            session.Frames(2);
            sending.OnClickSendTroops();
            Answered(session, "SendUnit");

            using (var user = AppModel.ReadUser())
            {
                Assert.Null(user.Units.FindInBunkerUnit());
                var back = user.Units.GetUnits(UnitFilterTypeId.Troops, UnitFilterStateId.Incoming, UnitFilterOwnerId.ThisUser, TroopsOrderId.Bunker).Single();
                // The incoming bunker-order unit carries 33 = 30 + 3, and FindInBunkerUnit finds
                // nothing left in the bunker.
                Assert.Equal(33, back.TroopsPayload.Troops.Capacity()); // on their way back to the sector
                // The sector's 25 were not part of the send and stay.
                Assert.Equal(25, user.Troops.Get().Capacity()); // whose own troops stay
            }
            // The server's bunker is empty too: its one bunker-order unit is the one moving back.
            lock (session.Server.State.Sync)
                Assert.NotNull(session.Server.State.GameData["wd"]["u"].AsArray().Single(u => (int?)u["pt"]?["o"] == 7)["sb"]);
            Assert.Empty(session.Errors);
        }, state => state.GameData["wd"]["u"].AsArray().Add(JsonNode.Parse(
            // A march to the bunker that has arrived: the client merges it into its bunker unit.
            "{\"i\": 9, \"o\": 1001, \"t\": 1001, \"u\": 0, \"sf\": {\"d\": \"2026-01-01T00:00:00.000Z\", \"a\": \"2026-01-01T00:01:00.000Z\", \"o\": \"00:01:00\"}, \"pt\": {\"o\": 7, \"t\": {\"t\": {\"5\": 3}}}}"))));

        [Fact]
        public void ActionPanel_CancelsAMarchWithAnItem() => Isolated.Run(() => Run(session =>
        {
            // The first opened MilitaryActionPanel view is taken, whatever its state.
            var panel = LoggedIn.Opened<MilitaryActionPanel>(v => true).Context; // the map navigation's, as the host places it
            // Exactly one army item is in transit, and it carries 10 troops.
            Assert.Equal(10, panel.Army.Items.List.Single(i => i.StateId.Value == (int)MilitaryActionPanelArmyItemContext.UnitState.InTransit).TroopsCount);
            var march = ((ActionPanelTrackingContext)panel.Tracking).Items.List.Single(i => i.State.Value == (int)ActionPanelTrackingItemContext.States.FromSector);
            // The march was set five minutes old by the prepare callback, so action type 4 (recall
            // by item) is expected rather than a free cancel.
            Assert.Equal(4, march.ActionType.Value); // the recall, past the free cancel's minute

            march.OnBackButtonClick();
            session.Frames(3);
            // The buy-and-use popup holds a single item, and using it sends CancelUnit.
            Popup<BuyAndUseItemContext>(PopupType.BuyAndUseItemPopup).Items.List.Single().Use(); // the user's one recall
            Answered(session, "CancelUnit");

            using (var user = AppModel.ReadUser()) // turned back by the server, for the 5 minutes it had marched
            {
                // Unit 7 no longer moves forward, and item 10000 is used up.
                Assert.Null(user.Units.GetUnit(7).StateMovingForward);
                Assert.Equal(0, user.BlackMarket.GetItemsCount(10000));
            }
            var back = ((ActionPanelTrackingContext)panel.Tracking).Items.List.Single(i => i.State.Value == (int)ActionPanelTrackingItemContext.States.ToSector);
            // The returning march offers action type 3 with a boost cost of 5 gold.
            Assert.Equal(3, back.ActionType.Value); // brought home at once for gold
            Assert.Equal(5, back.BoostCost.Value);
            // Pressing the boost opens an alert, and its first button confirms the instant return.
            back.OnBoostButtonClick();
            session.Frames(3);
            LoggedIn.Opened<AlertPopup>(p => p.IsOpened).Context.FirstButtonClickCallback();
            Answered(session, "UnitReturnInstantly");

            using (var user = AppModel.ReadUser())
                Assert.Equal(45, user.Resources.Raw.GoldMoney); // the stand-in's price, 5 gold for the hour begun
            // The research and build panels are counted after the march jobs, in the same session.
            Assert.Equal(2, ((ActionPanelResearchContext)panel.Research).Items.Count); // the user's researcher, and one for hire
            Assert.Equal(3, ((ActionPanelBuildContext)panel.Build).Items.Count); // the two builders the user can have, and one for hire
            Assert.Empty(session.Errors);
        }, state =>
        {
            // The callback runs before login. It moves unit 7's "sf" "d" value five minutes back,
            // formatted by Reply.Time.
            state.GameData["wd"]["u"].AsArray().Single(u => (long)u["i"] == 7)["sf"]["d"] = global::GameServer.Reply.Time(DateTime.UtcNow.AddMinutes(-5));
            // Item 1102 is removed from the player's items so the return boost has to be paid in
            // gold.
            state.GameData["bm"]["bmi"].AsObject().Remove("1102"); // no speed-up item: the boost is paid in gold
        }));

        [Fact]
        public void Hospital_HealsTheWoundedTroops() => Isolated.Run(() => Run(session =>
        {
            // Slot 8 opens the hospital form, and the job goes through its MilitaryHospital
            // context.
            var hospital = Tap<MilitaryHospitalContext>(session, 8).MilitaryHospital;
            // The ids are sorted. The wounded are 8 infantry (id 1) and 2 armoured (id 5).
            Assert.Equal(new[] { 1, 5 }, hospital.MilitaryHospitalItems.List.Select(i => i.CurrentId.Value).OrderBy(id => id)); // 8 infantry and 2 armoured

            // Select-all and the heal button are called by their handler names through reflection.
            Command(hospital, "OnSelectAllClick");
            session.Frames(2);
            Command(hospital.BottomControl, "OnButtonHealingClick");
            Answered(session, "StartHealing");

            using (var user = AppModel.ReadUser())
            {
                // A single healing entry holds all 10 wounded (8 + 2), and its construction is in
                // progress.
                Assert.Equal(10, user.Troops.Healing.Single().Troops.Capacity());
                Assert.True(user.Troops.Healing.Single().ConstructionInfo.IsInProgress);
            }
            // The bottom control's flag shows the healing has started.
            Assert.True(hospital.BottomControl.HealingInProgress.Value);
            Assert.Empty(session.Errors);
        }));

        [Fact]
        public void Hospital_ReadsTheGeneralHealingTimeAfterTheInfantrys() => Isolated.Run(() => Run(session =>
        {
            // The prepare callback puts the infantry entry first in the sign-in "z" list. Both
            // settings must still hold after reading it: the general 50 and the infantry 100.
            Assert.Equal(50, AppModel.Settings.Features.Hospital.HealingTimePercents);
            Assert.Equal(100, AppModel.Settings.Features.Hospital.HealingTimePercentsInfantry);
            Assert.Empty(session.Errors);
        }, state => state.SignIn["z"].AsArray().Insert(0, "hospital_HealingTimePercentsInfantry:100"))); // sent before the general entry

        [Fact]
        public void Bioreactor_ConvertsResources() => Isolated.Run(() => Run(session =>
        {
            // Slot 9 opens the bioreactor form with two conversion jobs.
            var bioreactor = Tap<BioreactorContext>(session, 9);
            Assert.Equal(2, bioreactor.Jobs.Count); // to uranium at once, to titanite in 2 hours

            // Starting the first job opens a confirmation popup, and its OK sends
            // StartConversionJob.
            bioreactor.Jobs.List[0].OnStart();
            session.Frames(3);
            Popup<MiniBankPurchaseConfirmationContext>(PopupType.BioreactorConversionConfirmationPopup).OnOkClick();
            Answered(session, "StartConversionJob");

            using (var user = AppModel.ReadUser())
            {
                // 1000 money becomes 300 uranium, compared to whole units.
                Assert.Equal(5000 - 1000, user.Resources.Raw.Money, 0);
                Assert.Equal(1000 + 300, user.Resources.Raw.Uranium, 0);
            }
            Assert.Empty(session.Errors);
        }));

        /// <summary>
        /// A biochip speed bonus that runs out leaves a running titanite conversion's finish as it
        /// was: only a biochip job is sped up at its start.
        /// </summary>
        [Fact]
        public void Bioreactor_KeepsATitaniteJobsFinish_WhenTheBiochipBonusEnds() => Isolated.Run(() => Run(session =>
        {
            // The prepare callback adds an effect entry that ends three seconds after login. The
            // test polls until the biochip speed power reads zero.
            session.Until(() => Read(user => user.Effect.GetPowerEffect(EffectTypeId.DragonBiochipConversionSpeed)) == 0);

            // The time left is the job's finish time minus the model's normalized current time.
            var left = Read(user => user.ResourcesConversion.CurrentJob.ConversionFinishTime.Value - user.Normalization.Time);
            // The job was set to finish two hours after start, so 110 to 120 minutes allows for
            // the time the test has run.
            Assert.InRange(left.TotalMinutes, 110, 120);
            Assert.Empty(session.Errors);
        }, state =>
        {
            // One captured now keeps the job's start, its finish and the effect's end on the same
            // base.
            var now = DateTime.UtcNow;
            // A bioreactor entry is written with one job whose "s" and "f" times are two hours
            // apart.
            state.GameData["bc"] = JsonNode.Parse("{\"i\": 2, \"a\": 50, \"j\": [{\"i\": 1, \"t\": 2, \"s\": \"" + global::GameServer.Reply.Time(now)
                + "\", \"f\": \"" + global::GameServer.Reply.Time(now.AddHours(2)) + "\", \"c\": {\"m\": 1000}, \"o\": {\"t\": 300}, \"r\": 2}]}");
            // The effect entry's end is set three seconds ahead, so the wait at the top lasts only
            // a few seconds.
            state.GameData["ef"]["s"].AsArray().Add(JsonNode.Parse("{\"t\": 23, \"a\": {\"d\": \"" + global::GameServer.Reply.Time(now.AddSeconds(3)) + "\", \"v\": 50}}"));
        }));

        [Fact]
        public void AnUpgradeTheServerRefuses_IsUndone() => Isolated.Run(() => Run(session =>
        {
            // Rewrite replaces only Buy's reply with a fault; every other reply passes through
            // unchanged.
            session.Server.Rewrite = (method, reply) => method == "Buy" ? global::GameServer.Reply.Fault("Not enough resources") : reply;

            // Upgrade still returns once the Buy request is seen, and it runs the frames its
            // faulted answer takes.
            Upgrade(session, 2);

            using (var user = AppModel.ReadUser())
            {
                // The refused upgrade leaves no construction in progress and the money at 5000.
                Assert.False(user.Sector.GetBuilding(2).ConstructionInfo.IsInProgress);
                Assert.Equal(5000, user.Resources.Raw.Money, 3);
            }
            Assert.Contains(session.Errors, e => e.Contains("Not enough resources")); // the command's fault, logged
        }));

        [Fact]
        public void TrainingMoreTroopsThanTheMoneyPays_OffersTheMissingResources() => Isolated.Run(() => Run(session =>
        {
            // The barracks opens through its clicker handler, as in the training test.
            Command(Sector[4].Context.Value, "OnBarraksClick");
            session.Frames(4);
            var shop = Shown<MilitaryUnitShopContext>(FormType.UnitShopForm);
            var tab = (MilitaryUnitShopTabContext)shop.RootTabs.Tabs[shop.RootTabs.Tabs.Index];
            ((MilitaryUnitShopItemContext)tab.Collection.List.First(i => i.Type.Value.Id == 3)).OnSelectCallback();
            session.Frames(2);
            // At 80 money each, 80 grenadiers cost 6400, more than the 5000 the player has.
            shop.BuyContext.SliderSelectorValue.Set(80); // 80 grenadiers cost 6400
            session.Frames(1);
            shop.BuyContext.OnBuy();
            session.Frames(3);

            // The missing-resources popup is found among the opened popups by type and open state.
            Assert.NotNull(LoggedIn.Opened<IPopupState>(p => p.Type == PopupType.MissingResourcesAdvancedPopup && p.IsOpened));
            // No Buy request was sent, and the money is untouched.
            Assert.Null(Sent(session, "Buy"));
            Assert.Equal(5000, Read(user => user.Resources.Raw.Money), 3);
            Assert.Empty(session.Errors);
        }));

        [Fact]
        public void BuildingShop_OutsideBuildings_UpgradesAnExternalBuilding() => Isolated.Run(() => Run(session =>
        {
            // UraniumWorks opens the external building form from the building shop's outside tab.
            var works = UraniumWorks(session);
            // The Info tab's action handler is called by name, and it sends
            // UpgradeExternalBuilding.
            Command(works.Tabs[(int)MilitaryExternalBuildingFormContext.Tab.Info], "OnActionClick");
            session.Frames(3);
            Answered(session, "UpgradeExternalBuilding");

            using (var user = AppModel.ReadUser())
            {
                Assert.True(user.ExternalBuildings.IsConstructionInProgress());
                // The upgrade takes 20 of 100 screws and 200 of 5000 money.
                Assert.Equal(100 - 20, user.ExternalBuildings.GetScrews(), 3); // level 2 costs 20 screws and 200 money
                Assert.Equal(5000 - 200, user.Resources.Raw.Money, 3);
            }
            Assert.Empty(session.Errors);
        }));

        [Fact]
        public void ExternalBuildingGarrison_SendsTroopsToReinforceIt() => Isolated.Run(() => Run(session =>
        {
            var works = UraniumWorks(session);
            // Setting Tabs.Index switches to the garrison tab, whose send handler opens the troops
            // sending form.
            works.Tabs.Index = (int)MilitaryExternalBuildingFormContext.Tab.Garrison; // its garrison tab
            session.Frames(3);
            Command(works.Tabs[works.Tabs.Index], "OnSendTroops");
            session.Frames(4);

            var sending = Shown<MilitaryTroopsSendingContext>(FormType.TroopsSendingForm);
            sending.Selection.ClickSelectSectorTroops();
            session.Frames(2);
            sending.OnClickSendTroops();
            Answered(session, "SendUnit");

            using (var user = AppModel.ReadUser())
            {
                // A single reinforcement-order march carries the sector's 25 troops.
                var march = user.Units.GetUnits(UnitFilterTypeId.Troops, UnitFilterStateId.Moving, UnitFilterOwnerId.ThisUser, TroopsOrderId.Reinforcement).Single();
                Assert.Equal(25, march.TroopsPayload.Troops.Capacity());
            }
            Assert.Empty(session.Errors);
        }));

        /// <summary>
        /// A named route target destroyed and made again, as a reloaded scene makes it, is the one
        /// that the followers find.
        /// </summary>
        [Fact]
        public void ARouteTargetMadeAgain_IsTheOneFollowersFind() => Isolated.Run(() => Run(session =>
        {
            // Unity's Destroy takes effect at the end of the frame, so one frame runs before the
            // target is made again.
            UnityEngine.Object.Destroy(RouteTarget("Gate"));
            session.Frames(1);

            var again = RouteTarget("Gate");

            // The follower lookup by name must return the new object, not the destroyed one.
            Assert.Same(again, ExternalRouteFollower.GetTarget("Gate"));
        }));

        /// <summary>
        /// A scene object holding a route target of that name, woken as the scene wakes it.
        /// </summary>
        private static UnityEngine.GameObject RouteTarget(string name)
        {
            // The object is deactivated before the component is added, so the component's wake
            // runs only once SetActive(true) is called, after Name is set.
            var target = new UnityEngine.GameObject(name);
            target.SetActive(false);
            target.AddComponent<ExternalFollowerTarget>().Name = name;
            target.SetActive(true);
            return target;
        }

        /// <summary>
        /// The uranium works' form, opened from the building shop's outside tab, which lists the
        /// two external buildings.
        /// </summary>
        private static MilitaryExternalBuildingFormContext UraniumWorks(LoggedIn session)
        {
            // The empty slot 14 opens the building shop, which is cast to the Military shop to
            // reach its outside list.
            var shop = (MilitaryBuildingShopContext)Tap<BuildingShopContext>(session, 14);
            // Setting TabIndex switches the shop tab, as its tab button does.
            shop.TabIndex.Set((int)BuildingShopContext.Tabs.OutsideBuildings); // the shop's tab button
            session.Frames(3);
            Assert.Equal(2, shop.OutsideBuildings.Count);

            // The external building of type 1 is opened through its handler, called by name.
            Command(shop.OutsideBuildings.List.Single(b => b.BuildingTypeId.Value == 1), "OnOpenCallback");
            session.Frames(4);
            return Shown<MilitaryExternalBuildingFormContext>(FormType.ExternalBuildingForm);
        }

        /// <summary>
        /// The technologies in the research center's first tree, in their rows' order.
        /// </summary>
        private static System.Collections.Generic.List<MilitaryTechTreeElementContext> Technologies(MilitaryScientificCenterContext center)
        {
            // Rows are flattened in order, and elements with no name are dropped, so only real
            // technologies remain.
            return center.TechTree1.TechTreeRows.List.SelectMany(row => row.Elements.List).Where(e => e.Name.Value != null).ToList();
        }

        /// <summary>
        /// The program logged in (LoggedIn.Run), with the contexts' failed refreshes, which the
        /// refresh queue logs and skips, counted among its errors.
        /// </summary>
        private static void Run(Action<LoggedIn> test, Action<global::GameServer.State> prepare = null)
        {
            // The prepare callback is passed through to LoggedIn.Run, which applies it to the
            // server state before login.
            LoggedIn.Run(session =>
            {
                // Only log lines containing a newline followed by "TryRefresh: " count as errors;
                // other log output is ignored.
                UnityLogger.LogAdded += line =>
                {
                    if (line.Contains("\nTryRefresh: "))
                        session.Errors.Add(line);
                };
                // The test body runs after the handler is attached, so failures during the job are
                // caught.
                test(session);
            }, prepare);
        }

        /// <summary>
        /// Taps the building and starts its upgrade from its info form, as the player does.
        /// </summary>
        private static BuildingInfoContext Upgrade(LoggedIn session, int slotId)
        {
            // The info form's context is returned, so callers can reach its UpgradeObject after
            // the Buy is answered.
            var info = Tap<BuildingInfoContext>(session, slotId);
            Command(info.BuildingInfo.UpgradeObject, "OnActionClick");
            Answered(session, "Buy");
            return info;
        }

        /// <summary>
        /// Taps the empty slot, picks the type in the building shop and starts building it.
        /// </summary>
        private static void Build(LoggedIn session, int slotId, int typeId)
        {
            // Build does not wait for any request. Callers either call Answered or look for the
            // popup the press opens.
            var shop = Tap<BuildingShopContext>(session, slotId);
            shop.RegularBuildings.List.First(b => b.Type.Id == typeId).OnOpenCallback();
            session.Frames(3);
            Command(Shown<BuildingInfoContext>(FormType.BuildingInfoForm).BuildingInfo.UpgradeObject, "OnActionClick");
            session.Frames(3);
        }

        /// <summary>
        /// Taps the sector's slot as the player does, and gives the context of the form it opens.
        /// </summary>
        private static T Tap<T>(LoggedIn session, int slotId) where T : class
        {
            // The click goes to the slot's context. After four frames, the form that opened is
            // taken by the current form's type, so callers need not know which form a slot opens.
            Sector[slotId].Context.Value.Click();
            session.Frames(4);
            return Shown<T>(AppViewModel.Forms.CurrentForm.Type);
        }

        private static MilitarySectorContext Sector
        {
            // The sector is reached through the main scene manager's context, cast to the Military
            // types.
            get { return (MilitarySectorContext)((MilitaryMainSceneContext)AppViewModel<MainSceneManager>.Impl.Context).Sector; }
        }

        /// <summary>
        /// The clicker over the sector's building: its free boost, or its completion mark.
        /// </summary>
        private static MilitaryBuildingFreeBoostClickerContext Clicker(int slotId)
        {
            var building = Sector[slotId].Context.Value;
            // FreeBoostClicker is looked up by name on the building context's runtime type and
            // read from that instance.
            return (MilitaryBuildingFreeBoostClickerContext)building.GetType().GetField("FreeBoostClicker").GetValue(building);
        }

        private static T Shown<T>(FormType type) where T : class
        {
            // Only an opened form of the given type counts; ContextOf asserts that one was found.
            return ContextOf<T>(LoggedIn.Opened<IFormState>(f => f.Type == type && f.IsOpened), type);
        }

        private static T Popup<T>(PopupType type) where T : class
        {
            // Popups are found the same way, among the opened popup views.
            return ContextOf<T>(LoggedIn.Opened<IPopupState>(p => p.Type == type && p.IsOpened), type);
        }

        private static T ContextOf<T>(object view, Enum screen) where T : class
        {
            // The assert's message names the screen that did not open.
            Assert.True(view != null, screen + " not opened");
            // A view may expose more than one public property named Context, so their values are
            // filtered to the first one of type T.
            return view.GetType().GetProperties().Where(p => p.Name == "Context").Select(p => p.GetValue(view)).OfType<T>().First();
        }

        /// <summary>
        /// Calls the context's method that a button's binding names, as the binding finds it.
        /// </summary>
        private static void Command(object context, string name, params object[] args)
        {
            // Non-public handlers are found too. An exception thrown by the handler reaches the
            // test wrapped in TargetInvocationException.
            context.GetType().GetMethod(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance).Invoke(context, args);
        }

        private static T Read<T>(Func<UserReadGuard, T> read)
        {
            // The read guard is disposed as soon as the value is taken.
            using (var user = AppModel.ReadUser())
                return read(user);
        }

        /// <summary>
        /// Runs frames until the server got the command, and then those its answer takes.
        /// </summary>
        private static void Answered(LoggedIn session, string method)
        {
            // Sent finds any earlier request of the same method, so Answered returns at once for a
            // method already sent earlier in the test.
            session.Until(() => Sent(session, method) != null);
            // Ten frames let the server's answer arrive and be applied.
            session.Frames(10);
        }

        private static Network.StandInServer.Request Sent(LoggedIn session, string method)
        {
            // The latest request with that method is returned, or null if there is none.
            return session.Server.Requests.LastOrDefault(r => r.Method == method);
        }
    }
}









