/*
 * UI-level tests of the map, locations, towers, radar and battle reports, run against a server
 * whose replies, requests and game data the session exposes. Each Fact wraps its body in
 * Isolated.Run and LoggedIn.Run. It opens the map through OpenMap, calls the contexts' handlers as
 * their buttons would, then either advances a fixed number of frames with session.Frames or polls
 * with session.Until for asynchronous loads. Checks run against context values, against the user
 * model read through AppModel.ReadUser, and against session.Server's recorded requests and state.
 * Popup and Form find the opened view of a type and pull its Context by reflection. Most tests end
 * by asserting that session.Errors is empty.
 */
using System.Linq;
using Assets.Core.Model;
using Assets.Core.Model.Gameplay.Map;
using Assets.Core.Model.Gameplay.Troops;
using Assets.Core.Model.Gameplay.Units;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Navigation;
using Assets.Mobile.ViewModel.Base.Controls.MainScene.Map;
using Assets.Mobile.ViewModel.Base.Forms.MailForm;
using Assets.Mobile.ViewModel.Base.Forms.Emitters;
using Assets.Mobile.ViewModel.Base.Forms.Radar;
using Assets.Mobile.ViewModel.Base.Forms.TroopsSending;
using Assets.Mobile.ViewModel.Base.Helpers;
using Assets.Mobile.ViewModel.Military.Controls.MainScene.Map;
using Assets.Mobile.ViewModel.Military.Forms.Emitters;
using Assets.Mobile.ViewModel.Military.Forms.MailForm;
using Assets.Mobile.ViewModel.Military.Forms.Radar;
using Assets.Mobile.ViewModel.Base.Managers;
using Assets.Mobile.ViewModel.Base.Popups;
using Assets.Mobile.ViewModel.Base.Popups.GlobalMap;
using Assets.Mobile.ViewModel.Military.Popups;
using Assets.Mobile.ViewModel.Military.Popups.GlobalMap;
using Assets.Mobile.Views.Military.Forms;
using Assets.Mobile.Views.Military.Map;
using UnityEngine;
using Game.Tests.Start;
using Xunit;

namespace Game.Tests.Jobs
{
    /// <summary>
    /// The world map, its locations and the battle reports: the map opened as the main scene
    /// opens it after the login, its menus and forms as the map's items open them, against the
    /// game server stand-in.
    /// </summary>
    public class MapTests
    {
        /// <summary>
        /// The whole test depends on the data files putting the user at (100,100) with three
        /// sectors, two locations and one tower in range.
        /// </summary>
        [Fact]
        public void TheMapShowsTheSectorsAndLocationsAroundTheUser() => Isolated.Run(() => LoggedIn.Run(session =>
        {
            var map = OpenMap(session);
            Assert.Equal(new MapPosStruct(100, 100), map.CurrentPosition.Value);
            Assert.Equal(3, map.Sectors.Count);
            // Names are sorted before the comparison, so the order of the location contexts does
            // not matter.
            Assert.Equal(new[] { "Titanite deposit", "Uranium field" }, map.Locations.Contexts.Select(l => l.View.Value.LocationName).OrderBy(n => n));
            Assert.Equal(1, map.TowerLocations.Count);
            // Only a lower bound is checked on the raids.
            Assert.True(map.Raids.Count >= 2);

            // The go-to button's keypad moves the map to the typed coordinates, inside the map's size.
            var input = map.MapPosInputContext;
            // OnGoToButtonClick shows the keypad. Digits go to X until OnEnterY switches to Y: 1,
            // 2, 0 gives X = 120, then 9, 0 gives Y = 90, so applying moves the map to (120,90).
            map.OnGoToButtonClick();
            input.OnClick1(); input.OnClick2(); input.OnClick0();
            input.OnEnterY();
            input.OnClick9(); input.OnClick0();
            input.OnApply();
            Assert.Equal(new MapPosStruct(120, 90), map.CurrentPosition.Value);
            // Applying also hides the keypad.
            Assert.False(input.IsShowMapPosInput.Value);

            // The mode button switches to the towers' map there, which loads the towers alone.
            map.OnSwitchModeClick();
            // The mode switch does not finish within the call, so the test polls until the towers
            // mode is set.
            session.Until(() => map.GlobalMapMode.Value == BaseGlobalMapContext.GlobalMapStates.Towers);
            // Setting a 30-wide rect centred on the towers position makes the towers map load. The
            // wait below needs both the tower count and a recorded GetTowersMap request.
            map.SetRect(new MapRectStruct(map.CurrentTowersPosition.Value, 30));
            session.Until(() => map.TowerLocations.Count == 1 && session.Server.Requests.Any(r => r.Method == "GetTowersMap"));
            // The towers map keeps the position the keypad moved to.
            Assert.Equal(new MapPosStruct(120, 90), map.CurrentTowersPosition.Value);
            Assert.Empty(session.Errors);
        }));

        [Fact]
        public void ASectorMenuSendsTroopsToThatPlayer() => Isolated.Run(() => LoggedIn.Run(session =>
        {
            var map = OpenMap(session);
            // Single fails the test if the sector of user 1002 is missing or appears twice.
            map.Sectors.Contexts.Single(s => s.User.UserId == 1002).OpenMenu();
            // Three frames give the sector menu popup time to open before Popup looks it up; Popup
            // asserts that it is open.
            session.Frames(3);
            var menu = Popup<MilitaryGlobalMapSectorMenuContext>(PopupType.GlobalMapSectorMenuPopup);
            Assert.Equal("Ridgeback", menu.SectorName.Value);

            menu.OnAttack();
            session.Frames(3);
            var sending = Form<TroopsSendingContext>(FormType.TroopsSendingForm);
            // The sending form targets the player whose sector menu was used, with the Attack
            // order.
            Assert.Equal(1002, sending.CurrentState.FilterSettings.TargetId);
            Assert.Equal(TroopsOrderId.Attack, sending.CurrentState.OrderId);
            Assert.Empty(session.Errors);
        }));

        [Fact]
        public void LocationMenusSendTroopsToTheMineAndTheRaid() => Isolated.Run(() => LoggedIn.Run(session =>
        {
            var map = OpenMap(session);
            // Static and dynamic locations open different popups. The non-dynamic one uses
            // GlobalMapLocationMenuPopup, and its sending form carries the TargetId the data gives
            // it.
            map.Locations.Contexts.Single(l => !l.IsDynamicMine).OpenMenu();
            session.Frames(3);
            Popup<GlobalMapLocationMenuContext>(PopupType.GlobalMapLocationMenuPopup).OnAttack();
            session.Frames(3);
            Assert.Equal(-2001, Form<TroopsSendingContext>(FormType.TroopsSendingForm).CurrentState.FilterSettings.TargetId);
            // Closes the sending form so the next TroopsSendingForm lookup finds the one the next
            // menu opens.
            AppViewModel.Forms.CloseSync();

            // The dynamic mine uses GlobalMapDynamicLocationMenuPopup instead.
            map.Locations.Contexts.Single(l => l.IsDynamicMine).OpenMenu();
            session.Frames(3);
            Popup<GlobalMapDynamicLocationMenuContext>(PopupType.GlobalMapDynamicLocationMenuPopup).OnAttack();
            session.Frames(3);
            Assert.Equal(-2002, Form<TroopsSendingContext>(FormType.TroopsSendingForm).CurrentState.FilterSettings.TargetId);
            AppViewModel.Forms.CloseSync();

            map.Raids.Contexts.First().OpenMenu();
            session.Frames(3);
            var raidMenu = Popup<GlobalMapRaidLocationMenuContext>(PopupType.GlobalMapRaidLocationMenuPopup);
            // The raid menu's level arrives after it opens, so the test waits for a level above
            // zero before attacking.
            session.Until(() => raidMenu.Location.Level.Value > 0);
            raidMenu.OnAttack();
            session.Frames(3);
            var raid = Form<TroopsSendingContext>(FormType.TroopsSendingForm).CurrentState;
            Assert.Equal(MapObjectTypeId.RaidLocation, raid.FilterSettings.MapObjTypeId);
            // A raid's sending state is told apart by its RaidLocation map object type and the
            // Robbery order, not by a target id.
            Assert.Equal(TroopsOrderId.Robbery, raid.OrderId);
            Assert.Empty(session.Errors);
        }));

        [Fact]
        public void ATowerMenuShowsItsOwnerAndSendsTroopsToOccupyIt() => Isolated.Run(() => LoggedIn.Run(session =>
        {
            OpenMap(session).TowerLocations.Contexts.Single().OpenMenu();
            session.Frames(3);
            var menu = Popup<MilitaryGlobalMapTowerMenuContext>(PopupType.GlobalMapTowerMenuPopup);
            // The owner's name loads asynchronously; Level and ButtonsState are read only after it
            // has arrived.
            session.Until(() => menu.OwnerName.Value == "Grey Hawks");
            Assert.Equal(2, menu.Level.Value);
            // ButtonsState is an int, so it is compared with the cast ButtonStates.Foreigh value.
            Assert.Equal((int)GlobalMapAllianceSectorMenuContext.ButtonStates.Foreigh, menu.ButtonsState.Value);

            // Occupying opens the sending form with the Occupation order, aimed at the tower's
            // target id.
            menu.OnOccupy();
            session.Frames(3);
            var sending = Form<TroopsSendingContext>(FormType.TroopsSendingForm).CurrentState;
            Assert.Equal(-3001, sending.FilterSettings.TargetId);
            Assert.Equal(TroopsOrderId.Occupation, sending.OrderId);
            Assert.Empty(session.Errors);
        }));

        [Fact]
        public void AMovingUnitShowsItsInfoAndTheMapGoesToItsTarget() => Isolated.Run(() => LoggedIn.Run(session =>
        {
            // The military map context is needed for Units and UnitInfo.
            var map = (MilitaryGlobalMapContext)OpenMap(session);
            // Units arrive after the map opens; the test waits for unit 7 before selecting it.
            session.Until(() => map.Units.Contexts.Any(u => u.UnitId == 7));
            // A unit's menu is the map's inline info panel, not a popup, so its flags are checked
            // without waiting frames.
            map.Units.Contexts.Single(u => u.UnitId == 7).OpenMenu();
            Assert.True(map.UnitInfo.ShowUnitInfo.Value);
            Assert.True(map.UnitInfo.IsMe.Value);

            // Showing the target hides the panel and centres the map on the unit's target,
            // (104,101) in the data.
            map.UnitInfo.OnShowTarget();
            session.Frames(3);
            Assert.False(map.UnitInfo.ShowUnitInfo.Value);
            Assert.Equal(new MapPosStruct(104, 101), map.CurrentPosition.Value);
            Assert.Empty(session.Errors);
        }));

        [Fact]
        public void TheSectorTeleportsToTheChosenPlaceAndItsItemIsSpent() => Isolated.Run(() => LoggedIn.Run(session =>
        {
            var map = (MilitaryGlobalMapContext)OpenMap(session);
            // The map's teleport button shows the placing panel while the user has a teleport; the
            // panel follows the map as it is dragged to a free place.
            map.OnSectorTeleportClick();
            Assert.True(map.ShowSectorTeleport.Value);
            // The panel is the map's scene object that this shows; its view makes its context.
            var panel = new GameObject("SectorsTransferController").AddComponent<SectorsTransferController>();
            session.Frames(2);
            // Moving the map moves the panel, so its position reads (110,90), a place where
            // CanBuild is true.
            map.CurrentPosition.Set(new MapPosStruct(110, 90));
            Assert.Equal(new MapPosStruct(110, 90), panel.Context.CurrentPosition.Value);
            Assert.True(panel.Context.CanBuild.Value);

            // Its apply button asks to confirm the chosen place.
            panel.Context.OnApplyClick();
            session.Frames(3);
            // Confirming sends TeleportV2. The wait ends once TeleportationUnavailablePopup is
            // open, and the checks after it look at the request body and the user's map state.
            Popup<MilitaryTeleportActionPopupContext>(PopupType.TeleportActionPopup).OnMove();
            session.Until(() => LoggedIn.Opened<IPopupState>(p => p.Type == PopupType.TeleportationUnavailablePopup && p.IsOpened) != null);
            Assert.Contains("\"p\":{\"x\":110,\"y\":90}", session.Server.Requests.Single(r => r.Method == "TeleportV2").Body);
            using (var user = AppModel.ReadUser())
            {
                // After the move the user's map is ActiveMoving towards (110,90), and item 1700 is
                // no longer held.
                Assert.Equal(MapStateId.ActiveMoving, user.Map.StateId);
                Assert.Equal(new MapPosStruct(110, 90), new MapPosStruct(user.Map.ChangingToMapPos));
                Assert.False(user.BlackMarket.HasItems(1700));
            }
            Assert.False(map.ShowSectorTeleport.Value);
            Assert.Equal(1, (int)session.Server.State.GameData["ms"]);
            Assert.Empty(session.Errors);
        }));

        [Fact]
        public void AFreePortalsJumpTeleportsTheSectorThere() => Isolated.Run(() => LoggedIn.Run(session =>
        {
            // A free sector on the map opens the portal popup; its jump asks to confirm that place.
            var map = OpenMap(session);
            // Moving the view to (160,160) loads the sectors there, among them user 1004's, which
            // the test waits for.
            map.SetRect(new MapRectStruct(new MapPosStruct(160, 160), 30));
            session.Until(() => map.Sectors.Contexts.Any(s => s.User.UserId == 1004));
            map.Sectors.Contexts.Single(s => s.User.UserId == 1004).OpenMenu();
            session.Frames(3);
            Popup<GlobalMapTeleportPopupContext>(PopupType.GlobalMapTeleportPopup).Click();
            session.Frames(3);
            var jump = Popup<MilitaryTeleportActionPopupContext>(PopupType.TeleportActionPopup);
            // The confirmation shows the chosen place formatted by
            // LocationsHelper.GetMapPosString.
            Assert.Equal(LocationsHelper.GetMapPosString(new MapPos(160, 160)), jump.NewMapPos.Value);

            jump.OnMove();
            session.Until(() => session.Server.Requests.Any(r => r.Method == "TeleportV2"));
            // Single also asserts that exactly one TeleportV2 request went out.
            Assert.Contains("\"p\":{\"x\":160,\"y\":160}", session.Server.Requests.Single(r => r.Method == "TeleportV2").Body);
            Assert.Empty(session.Errors);
        }));

        [Fact]
        public void TheMapRefusesCoordinatesOffItAndTeleportsTheServerOrTheItemsRefuse() => Isolated.Run(() => LoggedIn.Run(session =>
        {
            var map = (MilitaryGlobalMapContext)OpenMap(session);
            // Typed coordinates off the map's size: an alert, and the map stays.
            map.OnGoToButtonClick();
            // Typing 5, 0, 0, 0 sets X to 5000, off the map. Applying opens an alert and leaves
            // the map at (100,100).
            map.MapPosInputContext.OnClick5(); map.MapPosInputContext.OnClick0(); map.MapPosInputContext.OnClick0(); map.MapPosInputContext.OnClick0();
            map.MapPosInputContext.OnApply();
            session.Frames(3);
            Assert.NotNull(LoggedIn.Opened<IPopupState>(p => p.Type == PopupType.AlertPopup && p.IsOpened));
            Assert.Equal(new MapPosStruct(100, 100), map.CurrentPosition.Value);

            // A teleport the server refuses is undone: the sector stays and keeps its item.
            session.Server.Rewrite = (method, reply) => method == "TeleportV2" ? GameServer.Reply.Fault("The place is taken") : reply;
            Teleport(session, map, true);
            session.Until(() => session.Server.Requests.Any(r => r.Method == "TeleportV2"));
            // Ten frames give the refused teleport time to be handled before the check that the
            // state is Active again and item 1700 is still held.
            session.Frames(10);
            using (var user = AppModel.ReadUser())
            {
                Assert.Equal(MapStateId.Active, user.Map.StateId);
                Assert.True(user.BlackMarket.HasItems(1700));
            }

            // A random teleport needs its own item, which the user lacks: the popup offers it and
            // nothing goes out.
            Teleport(session, map, false);
            // With directed set to false the confirmation asks for a random teleport. Lacking its
            // item, the user gets the unavailable popup with ItemInfo.
            var offer = Popup<MilitaryTeleportationUnavailablePopupContext>(PopupType.TeleportationUnavailablePopup);
            Assert.Equal(TeleportInfoType.ItemInfo, offer.CurrentState.InfoType);
            // Still exactly one TeleportV2 request, the refused one, so the random attempt sent
            // nothing.
            Assert.Single(session.Server.Requests, r => r.Method == "TeleportV2");
        }));

        /// <summary>
        /// The sector placing panel's apply button, as SectorsTransferContext.OnApplyClick opens
        /// the confirmation, and its move button.
        /// </summary>
        private static void Teleport(LoggedIn session, MilitaryGlobalMapContext map, bool directed)
        {
            // Opens the confirmation directly with the fixed place (110,90). IsDirectTeleport
            // chooses a directed or random teleport, and OnUseTeleport hands back the map's
            // teleport click.
            AppViewModel.Popups.Open(PopupType.TeleportActionPopup, new BaseTeleportActionPopupContext.State
            {
                Position = new MapPos(110, 90), IsDirectTeleport = directed, OnUseTeleport = map.OnSectorTeleportClick
            });
            session.Frames(3);
            // Presses move once the popup has had three frames to open. Callers then wait for or
            // check the result.
            Popup<MilitaryTeleportActionPopupContext>(PopupType.TeleportActionPopup).OnMove();
            session.Frames(3);
        }

        [Fact]
        public void TheRadarListsTheRaidsAndMinesAndSendsTroopsToARaid() => Isolated.Run(() => LoggedIn.Run(session =>
        {
            OpenMap(session).OnRadarButtonClick();
            session.Frames(3);
            var radar = Form<MilitaryRadarContext>(FormType.RadarForm);
            // Tabs are indexed by the RadarContext.Tab value cast to int.
            var raids = (RadarRaidLocationsContext)radar.Tabs[(int)RadarContext.Tab.RaidLocations];
            // Waits for one location, one dynamic location and at least two raid rows, after which
            // the GetRadarLocations request must have been recorded.
            session.Until(() => radar.LocationsCount.Value == 1 && radar.DynamicLocationsCount.Value == 1 && raids.Collection.Count >= 2);
            Assert.Contains(session.Server.Requests, r => r.Method == "GetRadarLocations");

            // The first raid row's action opens the sending form for a raid location.
            raids.Collection.List[0].Action();
            session.Frames(3);
            Assert.Equal(MapObjectTypeId.RaidLocation, Form<TroopsSendingContext>(FormType.TroopsSendingForm).CurrentState.FilterSettings.MapObjTypeId);
            Assert.Empty(session.Errors);
        }));

        [Fact]
        public void ABattleReportShowsTheFightAndRepeatsTheAttack() => Isolated.Run(() => LoggedIn.Run(session =>
        {
            // The opponents' notes are known from the map; the mail's military tab lists the
            // user's attack and the robbery of the user's sector, and a row opens its report.
            OpenMap(session);
            // Opens the mail on its military reports tab through the session, as its state asks.
            var mail = session.OpenForm<MilitaryMailFormContext>(FormType.MailForm, new MailBaseContext.State(MailBaseContext.Tab.MilitaryReports));
            var reports = (MilitaryMailContext)mail.Tabs[(int)MailBaseContext.Tab.MilitaryReports];
            // Waits until both reports from the data, 901 and 902, are listed.
            session.Until(() => reports.Reports.Count == 2);
            reports.Reports.List.Single(r => r.MessageId.Value == 901).ShowDetails();
            session.Frames(3);
            var report = Form<MilitaryBattleResultContext>(FormType.BattleResultForm);
            session.Until(() => report.ShowContent.Value);
            // The user attacked and won: the defender's side lost.
            Assert.False(report.SecondWin.Value);
            // Opening the details marks 901 read in the user's repository. ReportRead returns null
            // when the message is missing, which fails this check.
            Assert.True(ReportRead(901));

            // Its button sends more troops to the same player; the server keeps the report read.
            report.AdditionalTroopsCallback();
            session.Frames(3);
            var sending = Form<TroopsSendingContext>(FormType.TroopsSendingForm).CurrentState;
            Assert.Equal(1002, sending.FilterSettings.TargetId);
            Assert.Equal(TroopsOrderId.Robbery, sending.OrderId);
            // The read flag reaches the server's data only after a while, so the test polls for
            // it. Report 902, never opened, stays unread there.
            session.Until(() => ServerReportRead(session, 901));
            Assert.False(ServerReportRead(session, 902));
            Assert.Empty(session.Errors);
        }));

        [Fact]
        public void ABattleReportShowsTheViewersSideAsTheWinnerOfAWonAttack() => Isolated.Run(() => LoggedIn.Run(session =>
        {
            // The user's won attack lists the user's side first, as the winner.
            OpenMap(session);
            var mail = session.OpenForm<MilitaryMailFormContext>(FormType.MailForm, new MailBaseContext.State(MailBaseContext.Tab.MilitaryReports));
            var reports = (MilitaryMailContext)mail.Tabs[(int)MailBaseContext.Tab.MilitaryReports];
            session.Until(() => reports.Reports.Count == 2);
            reports.Reports.List.Single(r => r.MessageId.Value == 901).ShowDetails();
            session.Frames(3);
            var report = Form<MilitaryBattleResultContext>(FormType.BattleResultForm);
            session.Until(() => report.ShowContent.Value);
            // Both sides' win flags are checked: the viewer's side wins and the other loses.
            Assert.True(report.FirstWin.Value);
            Assert.False(report.SecondWin.Value);
            Assert.Empty(session.Errors);
        }));

        [Fact]
        public void TheOwnAlliancesTowerTakesTheResourcesSentForItsUpgrade() => Isolated.Run(() => LoggedIn.Run(session =>
        {
            var tower = OpenOwnTower(session);
            var info = tower.EmitterInfo;
            // The tower's info loads asynchronously; level 2 marks it as read.
            session.Until(() => info.CurrentLevel.Value == 2);
            // 900 of the level's 3000 are in: 30 of its 100 sendings.
            Assert.Equal(30, info.ResourcesSendings.Value);
            Assert.StartsWith("North ridge tower", tower.TitleText.Value);

            // One sending costs a hundredth of the price, confirmed first.
            info.OnSendResources();
            session.Frames(3);
            Popup<MiniBankPurchaseConfirmationContext>(PopupType.PurchaseConfirmationPopup).OnOkClick();
            session.Until(() => info.ResourcesSendings.Value == 31);
            // The body must contain this exact fragment: tower 7001 with 30.0 money and 0.0 of the
            // other resource.
            Assert.Contains("\"t\":7001,\"r\":{\"g\":0.0,\"m\":30.0", session.Server.Requests.Single(r => r.Method == "ContributeResources").Body);
            using (var user = AppModel.ReadUser())
                Assert.Equal(Money - 30, user.Resources.Raw.Money, 3);
            Assert.Empty(session.Errors);
        }));

        [Fact]
        public void TheOwnAlliancesTowerSendsItsAntigenToTheOtherTower() => Isolated.Run(() => LoggedIn.Run(session =>
        {
            var tower = OpenOwnTower(session);
            // The antigen tab lists the alliance's other tower as the receiver.
            tower.Tabs.TabIndex.Set((int)MilitaryEmitterInfoContext.Tab.Elixir);
            var antigen = tower.SendAntigen;
            session.Until(() => antigen.Emitters.Count == 1 && antigen.TargetName.Value != null);
            Assert.Equal("River tower", antigen.Emitters.Cast<SmallEmittersListItemContext>().First().EmitterName.Value);
            // 120 antigen can go out; sending 50 leaves the wait's 70, and the request names tower
            // 7002 as the destination.
            Assert.Equal(120, antigen.MaxQuantity.Value);

            antigen.InputSelectorValue.Set(50);
            antigen.OnSend();
            session.Until(() => antigen.MaxQuantity.Value == 70);
            Assert.Contains("\"d\":7002", session.Server.Requests.Single(r => r.Method == "SendAntigen").Body);
            Assert.Empty(session.Errors);
        }));

        [Fact]
        public void TheOwnAlliancesTowerFortificationTakesTheResourcesSentForItsNextLevel() => Isolated.Run(() => LoggedIn.Run(session =>
        {
            // The tower's info tab lists its fortifications; the infantry's opens its form.
            var info = OpenOwnTower(session).EmitterInfo;
            // Waits for both fortifications before opening the first one.
            session.Until(() => info.Fortifications.Count == 2);
            info.Fortifications.List[0].OnClick();
            session.Frames(3);
            var fortification = Form<FortificationInfoContext>(FormType.FortificationInfoForm);
            session.Until(() => fortification.CurrentLevel.Value == 1);
            Assert.Equal(2, fortification.MaxLevel.Value);
            Assert.Equal(10, fortification.NextDefBonus.Value);

            // One sending costs a twentieth of the next level's price, confirmed first.
            var sendings = fortification.CurrentResourcesSendings.Value;
            // Sendings are counted before the send, so the wait checks an increase of exactly one
            // from any starting count.
            fortification.OnSendResources();
            session.Frames(3);
            Popup<MiniBankPurchaseConfirmationContext>(PopupType.PurchaseConfirmationPopup).OnOkClick();
            session.Until(() => fortification.CurrentResourcesSendings.Value == sendings + 1);
            Assert.Contains("\"f\":0", session.Server.Requests.Single(r => r.Method == "ContributeFortificationResources").Body);
            using (var user = AppModel.ReadUser())
                Assert.Equal(Money - 40, user.Resources.Raw.Money, 3);
            Assert.Empty(session.Errors);
        }));

        /// <summary>
        /// The user's money in the data files.
        /// </summary>
        private const double Money = 5000;

        /// <summary>
        /// The alliance's first tower, opened from the alliance's towers list (the embassy's
        /// alliance info), once the list has read it whole.
        /// </summary>
        private static MilitaryEmitterInfoContext OpenOwnTower(LoggedIn session)
        {
            // Reaches the towers the way the UI does: the embassy, then the alliance info, then
            // its towers button, using AllianceTests' helpers.
            AllianceTests.AllianceInfo(AllianceTests.OpenEmbassy(session)).OnEmittersOpen();
            session.Frames(3);
            // Takes the opened MilitaryAllianceEmittersForm view's Context directly rather than
            // through ContextOf.
            var towers = LoggedIn.Opened<MilitaryAllianceEmittersForm>(f => f.IsOpened).Context;
            // Clicks the first tower only once two are listed and the first row's ShowHiddenInfo
            // is true.
            session.Until(() => towers.Emitters.Count == 2 && ((MilitaryEmittersListItemContext)towers.Emitters[0]).ShowHiddenInfo);
            ((MilitaryEmittersListItemContext)towers.Emitters[0]).OnClick();
            session.Frames(3);
            return Form<MilitaryEmitterInfoContext>(FormType.EmitterInfoForm);
        }

        private static bool ServerReportRead(LoggedIn session, long id)
        {
            // Locks State.Sync while it reads the server's game data. It returns true only when a
            // message in md.m has header i equal to id and r true, and false when none matches.
            lock (session.Server.State.Sync)
                return session.Server.State.GameData["md"]["m"].AsArray().Any(m => (long)m["h"]["i"] == id && (bool)m["h"]["r"]);
        }

        private static bool? ReportRead(long id)
        {
            // Reads the client's copy of the message, and returns null when the repository lacks
            // it.
            using (var user = AppModel.ReadUser())
                return user.Messages.Repository.GetMessage(id)?.Header.IsRead;
        }

        /// <summary>
        /// The map opened as the main scene's map button opens it, showing the rect that the map
        /// view's scroll controller gives, once its notes are loaded.
        /// </summary>
        internal static BaseGlobalMapContext OpenMap(LoggedIn session)
        {
            // Opens the map through the main scene manager, then sets a 30-wide rect centred on
            // the current position. It waits until the data's three sectors and two locations have
            // loaded, which every caller relies on.
            var scene = AppViewModel<MainSceneManager>.Impl;
            scene.OpenMap();
            var map = scene.Context.GlobalMap;
            map.SetRect(new MapRectStruct(map.CurrentPosition.Value, 30));
            session.Until(() => map.Sectors.Count == 3 && map.Locations.Count == 2);
            return map;
        }

        internal static TContext Popup<TContext>(PopupType type) where TContext : class
        {
            // Matches an open popup of the given type and returns its Context as TContext.
            return ContextOf<TContext>(LoggedIn.Opened<IPopupState>(p => p.Type == type && p.IsOpened));
        }

        internal static TContext Form<TContext>(FormType type) where TContext : class
        {
            return ContextOf<TContext>(LoggedIn.Opened<IFormState>(f => f.Type == type && f.IsOpened));
        }

        private static TContext ContextOf<TContext>(object view) where TContext : class
        {
            // Fails with "not opened" when no view matched. Otherwise it looks for the public
            // properties named Context, since a view can declare more than one, and returns the
            // first whose value is a TContext; First throws when none is.
            Assert.True(view != null, "not opened");
            return view.GetType().GetProperties().Where(p => p.Name == "Context")
                .Select(p => p.GetValue(view)).OfType<TContext>().First();
        }

        /// <summary>
        /// An own caravan standing in the sector it went to has no troops: the radar still lists
        /// the mines (the occupied ones it reads from the own units).
        /// </summary>
        [Fact]
        public void TheRadarListsTheMinesWhileACaravanStandsInItsTargetSector() => Isolated.Run(() => LoggedIn.Run(session =>
        {
            // The second argument to LoggedIn.Run edits the server state, adding an entry with i 9
            // to its wd.u array. The test selects the Locations tab and waits for one location and
            // one mine row.
            OpenMap(session).OnRadarButtonClick();
            session.Frames(3);
            var radar = Form<MilitaryRadarContext>(FormType.RadarForm);
            var mines = (RadarLocationsContext)radar.Tabs[(int)RadarContext.Tab.Locations];
            radar.Tabs.TabIndex.Set((int)RadarContext.Tab.Locations);
            session.Until(() => radar.LocationsCount.Value == 1 && mines.Collection.Count == 1);
            Assert.Empty(session.Errors);
        }, state => state.GameData["wd"]["u"].AsArray().Add(System.Text.Json.Nodes.JsonNode.Parse(
            "{\"i\": 9, \"o\": 1001, \"t\": 1002, \"u\": 0, \"ss\": {}, \"pd\": {\"c\": 1, \"r\": {\"m\": 100}}}"))));
    }
}
