/*
 * End-to-end tests of the alliance screens. Each Fact runs inside Isolated.Run and LoggedIn.Run,
 * which supply a logged-in session against a stub game server. The test drives view-model contexts
 * the way taps would, steps frames with session.Frames and polls with session.Until until the
 * model or the server shows the result. The helpers at the bottom open the embassy and the members
 * form, find rows and members, switch tabs, and press alert and purchase-confirmation buttons.
 * Each test subscribes Faults before acting and checks the collected exceptions at the end.
 * Results are read from AppModel.ReadUser, from session.Server.State.GameData, and from
 * session.Server.Requests, which holds each call's Method and Body in the order sent.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.Json.Nodes;
using Assets.Core.Dependencies.Logging;
using Assets.Core.Model.Gameplay.Achievements;
using Assets.Core.Model.Gameplay.Alliances.Commands;
using Assets.Core.Model.Gameplay.Alliances.Data;
using Assets.Core.Model.Gameplay.Alliances.Help.Data;
using Assets.Core.Model.Gameplay.Common.SceneObjects;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Core.Model.Gameplay.Map;
using Assets.Core.Model.Gameplay.Shop.BlackMarket.Data;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Navigation;
using Assets.Core.ViewModel;
using Assets.Core.Views.Base.Common;
using Assets.Mobile.ViewModel.Base.Controls.MainScene.Map;
using Assets.Mobile.ViewModel.Base.Forms.AllianceBroadcastMessage;
using Assets.Mobile.ViewModel.Base.Forms.AllianceCity;
using Assets.Mobile.ViewModel.Base.Forms.AllianceEffectsForm;
using Assets.Mobile.ViewModel.Base.Forms.AllianceMissionForm;
using Assets.Mobile.ViewModel.Base.Forms.AllianceStatistics;
using Assets.Mobile.ViewModel.Base.Forms.ClanBonusesForm;
using Assets.Mobile.ViewModel.Base.Forms.Embassy.ClanRequests;
using Assets.Mobile.ViewModel.Base.Forms.Embassy.EmbassyItems;
using Assets.Mobile.ViewModel.Base.Forms.Embassy.Members;
using Assets.Mobile.ViewModel.Base.Forms.Embassy;
using Assets.Mobile.ViewModel.Base.Forms.GlobalEvents;
using Assets.Mobile.ViewModel.Base.Forms.RanksPermissions;
using Assets.Mobile.ViewModel.Base.Forms.TechInfo;
using Assets.Mobile.ViewModel.Base.Managers;
using Assets.Mobile.ViewModel.Base.Popups;
using Assets.Mobile.ViewModel.Base;
using Assets.Mobile.ViewModel.Military.Controls.Embassy;
using Assets.Mobile.ViewModel.Military.Forms.AllianceMembers;
using Assets.Mobile.ViewModel.Military.Forms.Embassy;
using Assets.Mobile.ViewModel.Military.Forms.Emitters;
using Assets.Mobile.ViewModel.Military.Popups;
using Assets.Mobile.Views.Base.Forms;
using Assets.Mobile.Views.Base.Popups.AllianceHelp;
using Assets.Mobile.Views.Base.Popups;
using Assets.Mobile.Views.Military.Forms;
using Assets.Mobile.Views.Military.Popups;
using Game.Tests.Start;
using Xunit;

namespace Game.Tests.Jobs
{
    /// <summary>
    /// The alliance's screens, reached as the Military program reaches them after the login, with
    /// the user leading the alliance of stubs/GameServer/alliance-alliances.json (members 1001,
    /// 3002 the deputy, 3003 a recruit; requests of 3004 and 3005; invitations of 3006 and 3007).
    /// </summary>
    public class AllianceTests
    {
        /// <summary>
        /// Opens the embassy as the alliance's leader and reads the info tab's member count and
        /// header name. It also expects the settings entry to be shown.
        /// </summary>
        [Fact]
        public void EmbassyShowsTheOwnAlliance() => Isolated.Run(() => LoggedIn.Run(session =>
        {
            // Faults is subscribed first, so an exception logged while the embassy opens still
            // reaches the list checked at the end.
            var faults = Faults();
            var embassy = OpenEmbassy(session);
            var info = AllianceInfo(embassy);
            // MembersQuantity holds text, so the three members of the data file are compared as
            // the string "3".
            Assert.Equal("3", info.MembersQuantity.Value);
            Assert.Equal("Iron Wolves", info.AllianceInfoHeader.AllianceName.Value);
            Assert.True(embassy.ShowSettings);
            Assert.Empty(session.Errors);
            Assert.Empty(faults);
        }));

        /// <summary>
        /// Walks the members form through a rank change, a removal, one accepted request, a
        /// decline-all and one cancelled invitation. It then checks that exactly those five
        /// alliance calls went out, in that order.
        /// </summary>
        [Fact]
        public void ManagesMembersRanksAndRequests() => Isolated.Run(() => LoggedIn.Run(session =>
        {
            var faults = Faults();
            var form = OpenMembers(session);
            // The data file's three members each give one row.
            Assert.Equal(3, form.Members.Members.Count);

            // A member's rank (the row's set-rank button, then the popup's save).
            Row(form, 3003).OnSetRank();
            // Three frames give the popup time to open before LoggedIn.Opened looks it up; the
            // same pattern follows every action that opens a form or popup.
            session.Frames(3);
            var changeRank = LoggedIn.Opened<ChangeRankPopup>(p => p.IsOpened).Context;
            // The rank is picked by its Rank value rather than by position, so reordering the list
            // does not change what is chosen.
            changeRank.Ranks.Cast<RankListItemContext>().First(r => r.Rank == AllianceMemberRankId.Elite).OnSelect();
            changeRank.OnSaveClick();
            // The model's member is polled first; the user note cache keyed by id is then expected
            // to carry the same rank.
            session.Until(() => Member(3003).RankId == AllianceMemberRankId.Elite);
            Assert.Equal(AllianceMemberRankId.Elite, AppModel.UserNotes[3003].AllianceRankId);
            // The row's RankId is an int property, so the enum is cast for the comparison. The row
            // is polled because it updates after the model does.
            session.Until(() => Row(form, 3003).RankId.Value == (int)AllianceMemberRankId.Elite);

            // Removing a member, confirmed in the alert.
            Row(form, 3003).OnRemove();
            // Button 0 of the alert confirms the removal; without it no call is sent and the wait
            // below would not end.
            Answer(session, 0);
            // Member returns null once the model no longer holds 3003. Only after that does the
            // row count drop from 3 to 2.
            session.Until(() => Member(3003) == null);
            session.Until(() => form.Members.Members.Count == 2);

            // Join requests: one accepted, the rest declined.
            Tab(session, form, MilitaryClanMembersFormContext.Tabs.Requests);
            // The two join requests of 3004 and 3005.
            Assert.Equal(2, form.PlayersRequests.Requests.Count);
            ((Assets.Mobile.ViewModel.Base.Forms.Embassy.Members.AllianceRequestsListItemContext)form.PlayersRequests.Requests[0]).OnAccept();
            // The wait on Member(3004) shows that the first request in the list belongs to 3004,
            // who becomes a member once it is accepted.
            session.Until(() => Member(3004) != null);
            // Declining all removes the remaining request, 3005, so IsEmptyList turns true.
            form.PlayersRequests.OnDeclineAllClick();
            session.Until(() => form.PlayersRequests.IsEmptyList);

            // Invitations: one cancelled.
            Tab(session, form, MilitaryClanMembersFormContext.Tabs.Invited);
            // The two invitations of 3006 and 3007; cancelling one leaves a count of 1.
            Assert.Equal(2, form.InvitedPlayers.Invites.Count);
            ((Assets.Mobile.ViewModel.Base.Forms.Embassy.Members.AllianceInvitesListItemContext)form.InvitedPlayers.Invites[0]).OnDecline();
            session.Until(() => form.InvitedPlayers.Invites.Count == 1);
            // Assert.Equal on sequences needs the same calls in the same order and count.
            // Alliance.Refresh is filtered out, so only the actions' own calls are compared.
            Assert.Equal(new[] { "Alliance.ChangeRank", "Alliance.RemoveFromAlliance", "Alliance.AcceptRequest", "Alliance.DeclineAllRequests", "Alliance.CancelInvitation" },
                session.Server.Requests.Select(r => r.Method).Where(m => m.StartsWith("Alliance.") && m != "Alliance.Refresh"));
            Assert.Empty(session.Errors);
            Assert.Empty(faults);
        }));

        /// <summary>
        /// Turns off one permission switch of the deputy's rank. It then checks that the save keeps
        /// the flags that have no switch.
        /// </summary>
        [Fact]
        public void SavesRankPermissions() => Isolated.Run(() => LoggedIn.Run(session =>
        {
            var faults = Faults();
            // A member row's ranks button; each switch saves at once.
            Row(OpenMembers(session), 3002).OnOpenRanksSetting();
            session.Frames(3);
            var form = LoggedIn.Opened<MilitaryRankPermissionsListForm>(f => f.IsOpened).Context;
            // RankId is an int property, so the Deputy enum value is cast to find the deputy's
            // row.
            var deputy = form.PermissionsItems.Cast<RankPermissionsItemContext>().First(r => r.RankId.Value == (int)AllianceMemberRankId.Deputy);
            // The deputy's row shows five switches.
            Assert.Equal(5, deputy.Permissions.Count);
            // A switch's click saves at once. The wait below expects Statistics to become false,
            // so the rank held it before the click.
            deputy.Permissions.Cast<PermissionContext>().First(p => p.Type == AlliancePermissionType.Statistics).OnClick();
            // The user is read inside using on every poll, so each read is disposed before the
            // next frame runs.
            session.Until(() => { using (var user = AppModel.ReadUser()) return !user.Alliance.Permissions.HasPermission(AllianceMemberRankId.Deputy, AlliancePermissionType.Statistics); });
            // The flags with no switch keep what the ranks held.
            using (var user = AppModel.ReadUser())
            {
                // Diplomatic for diplomats and AllianceBoard for deputies have no switch here.
                // They must survive the save unchanged.
                Assert.True(user.Alliance.Permissions.HasPermission(AllianceMemberRankId.Diplomat, AlliancePermissionType.Diplomatic));
                Assert.True(user.Alliance.Permissions.HasPermission(AllianceMemberRankId.Deputy, AlliancePermissionType.AllianceBoard));
            }
            Assert.Empty(session.Errors);
            Assert.Empty(faults);
        }));

        /// <summary>
        /// Edits the settings form. One member slot is bought for gold, a rename is refused for
        /// lack of gold, the description is saved, and a refresh brings the new member limit.
        /// </summary>
        [Fact]
        public void EditsTheAllianceSettings() => Isolated.Run(() => LoggedIn.Run(session =>
        {
            var faults = Faults();
            var embassy = OpenEmbassy(session);
            embassy.OpenSettings();
            session.Frames(3);
            var settings = LoggedIn.Opened<AllianceSettingsForm>(f => f.IsOpened).Context;
            Assert.Equal("We hold the north ridge.", settings.Description.Value);
            // At least two languages must be on offer; the exact count is not fixed.
            Assert.True(settings.Languages.Count >= 2);

            // One more member slot, bought for gold after the confirmation.
            settings.OnExtend();
            session.Frames(3);
            LoggedIn.Opened<PurchaseConfirmationPopup>(p => p.IsOpened).Context.OnOkClick();
            // The gold is read only after Alliance.Extend was sent, when 30 gold remains.
            session.Until(() => session.Server.Requests.Any(r => r.Method == "Alliance.Extend"));
            using (var user = AppModel.ReadUser())
                Assert.Equal(30, user.Resources.Raw.GoldMoney);

            // Renaming costs more gold than is left: the missing gold is offered, nothing goes out.
            settings.AllianceName.Set("Grey Wolves");
            settings.OnRename();
            session.Until(() => LoggedIn.Opened<MissingResourcesSimplePopup>(p => p.IsOpened) != null);
            Assert.DoesNotContain(session.Server.Requests, r => r.Method == "Alliance.Rename");
            // The popup is closed so that it does not cover the settings form for the save that
            // follows.
            LoggedIn.Opened<MissingResourcesSimplePopup>(p => p.IsOpened).Context.ClosePopup();
            session.Frames(3);

            settings.Description.Set("Hold the line.");
            // The save is confirmed by polling the model's description rather than the form's
            // field, which already held the new text.
            settings.OnSave();
            session.Until(() => { using (var user = AppModel.ReadUser()) return user.Alliance.Appearance.Description == "Hold the line."; });
            // The alliance's refresh (on the server's alliance note) brings the new limit.
            new AllianceRefreshCmd().Execute();
            session.Until(() => { using (var user = AppModel.ReadUser()) return user.Alliance.Membership.MembersLimit == 25; });
            Assert.Empty(session.Errors);
            Assert.Empty(faults);
        }));

        /// <summary>
        /// Lists the alliances that take members, opens the one with id 502, and reads its member
        /// count, name, short name and description through its info button.
        /// </summary>
        [Fact]
        public void FindsAndViewsAnotherAlliance() => Isolated.Run(() => LoggedIn.Run(session =>
        {
            var faults = Faults();
            // The embassy's alliances tab, its "enter" list of alliances that take members.
            var embassy = OpenEmbassy(session);
            // The tab's context is read only after two frames, once the switch to the alliances
            // tab has taken effect.
            embassy.Tabs.TabIndex.Set((int)EmbassyContext.Tab.Alliances);
            session.Frames(2);
            // Tabs is indexed by the enum cast to int, and the entry is cast to the tab's own
            // context type.
            var alliances = (AlliancesTabContext)embassy.Tabs[(int)EmbassyContext.Tab.Alliances];
            alliances.Tabs.TabIndex.Set((int)AlliancesTabContext.Tab.EnterToAlliance);
            var list = (EnterImmediatelyTabContext)alliances.Tabs[(int)AlliancesTabContext.Tab.EnterToAlliance];
            // The list fills asynchronously, so its count of two is polled.
            session.Until(() => list.Alliances.Count == 2);

            // A row opens the alliance's description, whose info control visits it.
            list.Alliances.Cast<AllianceListItemContext>().First(a => a.AllianceId == 502).OnClick();
            session.Frames(3);
            var description = LoggedIn.Opened<MilitaryAllianceDescriptionForm>(f => f.IsOpened).Context;
            // The count "2" arrives after the form opens, so it is polled before the name is
            // checked.
            session.Until(() => description.AllianceInfo.MembersQuantity.Value == "2");
            Assert.Equal("Red Dawn", description.AllianceInfo.AllianceInfoHeader.AllianceName.Value);

            // Its info button: the visited alliance's header and description.
            description.AllianceInfo.OnInfoOpen();
            session.Frames(3);
            var info = LoggedIn.Opened<AllianceInfoForm>(f => f.IsOpened).Context;
            // The info form's description arrives later than its header, so it is polled before
            // the short name is read.
            session.Until(() => info.Description.Value == "Training alliance for new players.");
            Assert.Equal("RD", info.AllianceInfoHeader.ShortName.Value);
            Assert.Empty(session.Errors);
            Assert.Empty(faults);
        }));

        /// <summary>
        /// Opens the members' statistics. It checks the power sort's order and then the defensive
        /// tab's current values and changes.
        /// </summary>
        [Fact]
        public void ShowsTheMembersStatistics() => Isolated.Run(() => LoggedIn.Run(session =>
        {
            var faults = Faults();
            AllianceInfo(OpenEmbassy(session)).OnStatisticsOpen();
            session.Frames(3);
            var statistics = LoggedIn.Opened<AllianceStatisticsForm>(f => f.IsOpened).Context;
            // The statistics hold two items here, not one per member.
            Assert.Equal(2, statistics.StatisticsItems.Count);
            // Sorted by power, the deputy's 1300 comes before the leader's 500.
            statistics.SortType.OnSelectItem((int)AllianceStatisticsContext.SortTypes.Power);
            session.Frames(2);
            Assert.Equal(new double[] { 1300, 500 }, statistics.StatisticsItems.Cast<MemberStatisticsItemContext>().Select(i => i.CurrentValue.Value));
            // The Defensive tab, against last week's defence.
            statistics.TabIndex.Set((int)TroopsKindId.Defensive);
            session.Frames(2);
            Assert.Equal(new double[] { 300, 100 }, statistics.StatisticsItems.Cast<MemberStatisticsItemContext>().Select(i => i.CurrentValue.Value));
            Assert.Equal(new double[] { 100, 40 }, statistics.StatisticsItems.Cast<MemberStatisticsItemContext>().Select(i => i.ChangesValue.Value));
            Assert.Empty(session.Errors);
            Assert.Empty(faults);
        }));

        /// <summary>
        /// Picks the recipient ranks for a broadcast and sends a padded message. It checks the
        /// trimmed body, the sent count and the available count afterwards.
        /// </summary>
        [Fact]
        public void BroadcastsAMessageToRanks() => Isolated.Run(() => LoggedIn.Run(session =>
        {
            var faults = Faults();
            // The members form's "write to all" (bound to the protected OnWriteToAll).
            var members = OpenMembers(session).Members;
            // OnWriteToAll is non-public, so it is found by name and invoked by reflection. If the
            // method is renamed, GetMethod returns null and Invoke throws a
            // NullReferenceException.
            members.GetType().GetMethod("OnWriteToAll", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(members, null);
            session.Frames(3);
            var recipients = LoggedIn.Opened<AllianceMessageRecipientsPopup>(p => p.IsOpened).Context;
            // Only a lower bound on the ranks is checked, so added ranks do not break the test.
            Assert.True(recipients.Ranks.Count >= 2);
            // Every rank except Deputy is clicked. The sent body below then lists the single rank
            // value 20 under "r".
            foreach (var rank in recipients.Ranks.Cast<RankCheckerItemContext>().Where(r => r.RankId != AllianceMemberRankId.Deputy))
                rank.OnClick();
            recipients.OnWrite();
            session.Frames(3);
            var form = LoggedIn.Opened<AllianceBroadcastMessageForm>(f => f.IsOpened).Context;
            // Three messages are available before any is sent.
            Assert.Equal(3, form.AvailableMessageCount.Value);

            // The padded text shows in the body as "Muster at dawn." without its spaces. The
            // emptied field marks that the send went out.
            form.TextMessageToSend.Set(" Muster at dawn. ");
            form.OnSend();
            session.Until(() => form.TextMessageToSend.Value == string.Empty);
            // Assert.Contains on a string checks for a substring, so other fields may come before
            // or after this fragment.
            Assert.Contains("{\"t\":\"Muster at dawn.\",\"r\":[20]}", session.Server.Requests.Last(r => r.Method == "Alliance.SendMessage").Body);
            using (var user = AppModel.ReadUser())
                Assert.Equal(1, user.Alliance.Message.LeaderDailyMessagesSent);
            // MarkAsDirty makes the form count again. With one message sent, the 3 available
            // become 2.
            form.MarkAsDirty();
            session.Frames(2);
            Assert.Equal(2, form.AvailableMessageCount.Value);
            Assert.Empty(session.Errors);
            Assert.Empty(faults);
        }));

        /// <summary>
        /// Removing the leader's own row starts the alliance's deletion with a countdown. Its
        /// restore button then ends the deletion again.
        /// </summary>
        [Fact]
        public void TheLeaderLeavingDeletesTheAllianceUntilRestored() => Isolated.Run(() => LoggedIn.Run(session =>
        {
            var faults = Faults();
            var form = OpenMembers(session);
            // Row 1001 is the user, who leads the alliance.
            Row(form, 1001).OnRemove();
            Answer(session, 0);
            // ShowCountdown turns true once the deletion is underway. The model's DeletionTime
            // must then lie after the server's current time.
            session.Until(() => form.Members.ShowCountdown);
            using (var user = AppModel.ReadUser())
                Assert.True(user.Alliance.DeletionInProgress && user.Alliance.DeletionTime > AppModel.ServerTime.UtcNow);

            // The countdown's restore button (bound to the protected OnCancelClanDeletion).
            form.Members.GetType().GetMethod("OnCancelClanDeletion", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form.Members, null);
            session.Until(() => { using (var user = AppModel.ReadUser()) return !user.Alliance.DeletionInProgress; });
            Assert.Empty(session.Errors);
            Assert.Empty(faults);
        }));

        /// <summary>
        /// Starts without an alliance through WithoutAlliance. Accepts the academy invite that the
        /// main scene opens by itself, then checks the calls, the server state and the rank of
        /// trainee.
        /// </summary>
        [Fact]
        public void JoinsATrainingAllianceFromTheInvite() => Isolated.Run(() => LoggedIn.Run(session =>
        {
            var faults = Faults();
            // Without an alliance, the main scene asks to join an academy once the session began.
            session.Until(() => LoggedIn.Opened<MilitaryJoinAcademyPopup>(p => p.IsOpened) != null);
            var invite = LoggedIn.Opened<MilitaryJoinAcademyPopup>(p => p.IsOpened).Context;
            // The name shows the short name in brackets before the alliance's name.
            session.Until(() => invite.AllianceName.Value == "[IW] Iron Wolves");
            invite.OnAcceptInvite();
            // LastJoinAcademyAskTime being set marks that the answer was recorded.
            session.Until(() => { using (var user = AppModel.ReadUser()) return user.Alliance.LastJoinAcademyAskTime != null; });
            // Only calls whose method contains "Academy" are compared, and they must come as the
            // join and then the reply, in that order.
            Assert.Equal(new[] { "Alliance.JoinAcademy", "Alliance.RespondJoinAcademy" }, session.Server.Requests.Select(r => r.Method).Where(m => m.Contains("Academy")));
            // The JsonNode is cast to long explicitly; 501 must be the value under "aa" and "i" in
            // the server state.
            Assert.Equal(501, (long)session.Server.State.GameData["aa"]["i"]);
            // The user's next refresh brings the alliance to the model, a trainee of it.
            session.Until(() => { using (var user = AppModel.ReadUser()) return user.Alliance.HasAlliance && user.Alliance.Name == "Iron Wolves"; });
            using (var user = AppModel.ReadUser())
                Assert.Equal(AllianceMemberRankId.Trainee, user.Alliance.UserRankId);
            Assert.Empty(session.Errors);
            Assert.Empty(faults);
        }, WithoutAlliance));

        /// <summary>
        /// Starts without an alliance. A creation with an empty name is refused without a call; a
        /// named one then makes the user the new alliance's leader and costs gold.
        /// </summary>
        [Fact]
        public void CreatesAnAllianceAndRefusesAnEmptyName() => Isolated.Run(() => LoggedIn.Run(session =>
        {
            var faults = Faults();
            // Passing false makes OpenEmbassy wait until the user has no alliance, and it skips
            // the member count wait.
            var embassy = OpenEmbassy(session, false);
            embassy.Tabs.TabIndex.Set((int)EmbassyContext.Tab.CreateAlliance);
            session.Frames(2);
            var create = (CreateAllianceContext)embassy.Tabs[(int)EmbassyContext.Tab.CreateAlliance];

            // An empty name: the name check refuses it in a message and nothing goes out.
            create.OnCreateAllianceClick();
            Confirm(session);
            Answer(session, 0);
            Assert.DoesNotContain(session.Server.Requests, r => r.Method == "CreateAlliance");

            // Both a name and an abbreviation are set before the second attempt.
            create.AllianceName.Set("Night Watch");
            create.AllianceAbb.Set("NW");
            create.OnCreateAllianceClick();
            Confirm(session);
            // HasAlliance turning true is the sign that the creation finished; the name, the
            // leader rank and the 30 gold left are read after it.
            session.Until(() => { using (var user = AppModel.ReadUser()) return user.Alliance.HasAlliance; });
            using (var user = AppModel.ReadUser())
            {
                Assert.Equal("Night Watch", user.Alliance.Name);
                Assert.Equal(AllianceMemberRankId.Leader, user.Alliance.UserRankId);
                Assert.Equal(30, user.Resources.Raw.GoldMoney);
            }
            Assert.Empty(session.Errors);
            Assert.Empty(faults);
        }, WithoutAlliance));

        /// <summary>
        /// Starts without an alliance. A join request that the server refuses leaves nothing
        /// behind; a second request succeeds and is then cancelled from the alliance's description.
        /// </summary>
        [Fact]
        public void SendsAndCancelsAJoinRequest() => Isolated.Run(() => LoggedIn.Run(session =>
        {
            var faults = Faults();
            var embassy = OpenEmbassy(session, false);
            embassy.Tabs.TabIndex.Set((int)EmbassyContext.Tab.Alliances);
            session.Frames(2);
            var alliances = (AlliancesTabContext)embassy.Tabs[(int)EmbassyContext.Tab.Alliances];
            alliances.Tabs.TabIndex.Set((int)AlliancesTabContext.Tab.EnterToAlliance);
            var list = (EnterImmediatelyTabContext)alliances.Tabs[(int)AlliancesTabContext.Tab.EnterToAlliance];
            // Without an alliance, this list shows three alliances.
            session.Until(() => list.Alliances.Count == 3);

            // The server refuses the first request: its button comes back and nothing is kept.
            session.Server.Rewrite = (method, reply) => method == "Alliance.AddRequest" ? global::GameServer.Reply.Fault("Alliance is full") : reply;
            var dawn = list.Alliances.Cast<AllianceListItemContext>().First(a => a.AllianceId == 502);
            dawn.AllianceNote.OnSendRequest();
            session.Until(() => session.Server.Requests.Any(r => r.Method == "Alliance.AddRequest"));
            // The send button coming back shows that the refused request was dropped.
            session.Until(() => dawn.AllianceNote.ShowSendRequestButton);
            using (var user = AppModel.ReadUser())
                Assert.Empty(user.Alliance.UserAllianceRequests);
            session.Server.Rewrite = null;

            var steel = list.Alliances.Cast<AllianceListItemContext>().First(a => a.AllianceId == 503);
            steel.AllianceNote.OnSendRequest();
            // After a successful request, the user's request list holds one entry. The alert that
            // follows is closed with its first button.
            session.Until(() => { using (var user = AppModel.ReadUser()) return user.Alliance.UserAllianceRequests.Count == 1; });
            Answer(session, 0);

            // The alliance's description offers to cancel the request.
            steel.OnClick();
            session.Frames(3);
            var description = LoggedIn.Opened<MilitaryAllianceDescriptionForm>(f => f.IsOpened).Context;
            // The cancel option appears only once the description has loaded the pending request.
            session.Until(() => description.CanCancelRequest);
            description.OnCancelRequest();
            session.Until(() => !description.CanCancelRequest);
            // The server's "aa" "a" array must hold no entry whose "i" is 503.
            Assert.DoesNotContain(session.Server.State.GameData["aa"]["a"].AsArray(), r => (long)r["i"] == 503);
            // Assert.All passes when every recorded error mentions the refused request, including
            // the case of no errors at all.
            Assert.All(session.Errors, e => Assert.Contains("Alliance is full", e));
            Assert.Empty(faults);
        }, WithoutAlliance));

        /// <summary>
        /// Reads the alliance's two achievements, opens one of them at level 2 with a personal
        /// bonus, and takes the reward.
        /// </summary>
        [Fact]
        public void TakesAnAchievementsPersonalBonus() => Isolated.Run(() => LoggedIn.Run(session =>
        {
            var faults = Faults();
            var info = AllianceInfo(OpenEmbassy(session));
            Assert.Equal(2, info.Achievements.Count);
            // The achievement is found by its TypeId, cast from the enum, not by its position.
            var steel = info.Achievements.Cast<AchieveItemContext>().First(a => a.TypeId.Value == (int)AllianceAchievementTypeId.BrotherhoodOfSteel);
            Assert.Equal(2, steel.Level.Value);
            Assert.True(steel.HasUserBonus);

            // OnCliCk is the member's name as declared.
            steel.OnCliCk();
            session.Frames(3);
            var popup = LoggedIn.Opened<AllianceAchievementPopup>(p => p.IsOpened).Context;
            Assert.True(popup.ShowPersonalReward);
            // The description text comes filled in from the data.
            Assert.Equal("Train 2000 troops", popup.DescriptionText.Value);
            popup.GetReward();
            // HasUserBonus turning false shows that the reward was taken. The server state then
            // holds 3 at the "b" entry of the path read below.
            session.Until(() => !steel.HasUserBonus);
            Assert.Equal(3, (int)session.Server.State.GameData["pd"]["ex"][0]["i"]["2"]["b"]);
            Assert.Empty(session.Errors);
            Assert.Empty(faults);
        }));

        /// <summary>
        /// Asks the alliance for reinforcement once, is refused a second request of that kind, and
        /// then asks for resources.
        /// </summary>
        [Fact]
        public void AsksTheAllianceForReinforcementOnceAtATimeAndForResources() => Isolated.Run(() => LoggedIn.Run(session =>
        {
            var faults = Faults();
            var embassy = OpenEmbassy(session);
            embassy.Tabs.TabIndex.Set((int)EmbassyContext.Tab.Requests);
            session.Frames(2);
            var requests = ((AllianceHelpRequestsContext)embassy.Tabs[(int)EmbassyContext.Tab.Requests]).Reinforcement;
            // The requests tab already lists two requests before the user asks.
            session.Until(() => requests.AllianceHelpRequests.Count == 2);

            requests.OpenPopup();
            session.Frames(3);
            var ask = LoggedIn.Opened<ReinforcementAllianceHelpPopup>(p => p.IsOpened).Context;
            // The reinforcement popup offers three time items.
            Assert.Equal(3, ask.TimeItems.Count);
            ask.Description.Set("Hold the bridge");
            ask.OnCreateClick();
            session.Until(() => requests.AllianceHelpRequests.Count == 3);
            // Single throws unless the user has exactly one reinforcement request. Its Id of 73
            // comes from the server's reply.
            session.Until(() => { using (var user = AppModel.ReadUser()) return user.Alliance.Help.GetUserRequestsByTypeId(AllianceHelpRequestTypeId.Reinforcement, true).Single().Id == 73; });
            // The description goes out in the body under "s".
            Assert.Contains("\"s\":\"Hold the bridge\"", session.Server.Requests.Single(r => r.Method == "AllianceHelp.AddRequest").Body);

            // One request of the kind at a time: the second ends in the limit's message.
            requests.OpenPopup();
            session.Until(() => LoggedIn.Opened<ReinforcementAllianceHelpPopup>(p => p.IsOpened) != null);
            LoggedIn.Opened<ReinforcementAllianceHelpPopup>(p => p.IsOpened).Context.OnCreateClick();
            session.Frames(3);
            Assert.NotNull(LoggedIn.Opened<AlertPopup>(p => p.IsOpened));
            Assert.Single(session.Server.Requests, r => r.Method == "AllianceHelp.AddRequest");
            LoggedIn.Opened<AlertPopup>(p => p.IsOpened).Context.FirstButtonClickCallback();

            // Resources, read back whole by the alliance's next refresh.
            var resources = ((AllianceHelpRequestsContext)embassy.Tabs[(int)EmbassyContext.Tab.Requests]).Resources;
            resources.OpenPopup();
            session.Until(() => LoggedIn.Opened<ResourcesAllianceHelpPopup>(p => p.IsOpened) != null);
            var askResources = LoggedIn.Opened<ResourcesAllianceHelpPopup>(p => p.IsOpened).Context;
            askResources.Money.InputSelectorValue.Set(100);
            askResources.OnCreateClick();
            session.Until(() => session.Server.Requests.Count(r => r.Method == "AllianceHelp.AddRequest") == 2);
            // The refresh's answer carries the alliance's Revision 3, which shows that the whole
            // alliance was read back.
            new AllianceRefreshCmd().Execute();
            session.Until(() => { using (var user = AppModel.ReadUser()) return user.Alliance.Revision == 3; });
            Assert.Empty(session.Errors);
            Assert.Empty(faults);
        }));

        /// <summary>
        /// First researches the transport service from a member's row and boosts it for free. The
        /// same row then opens the sending form, whose send of 500 money goes out as a SendUnit
        /// call.
        /// </summary>
        [Fact]
        public void SendsResourcesOnceTheTransportServiceIsResearched() => Isolated.Run(() => LoggedIn.Run(session =>
        {
            var faults = Faults();
            // Without the transport service the row's button offers the technology, whose
            // research (a minute, boosted for free) runs.
            var members = OpenMembers(session);
            // Without the technology, the row's button opens an alert. Its first button leads to
            // the technology's info form.
            Row(members, 3002).OnSendResources();
            Answer(session, 0);
            session.Frames(3);
            // The info form is found through FormContext, since its context is read by type rather
            // than through a typed form.
            var transport = (TechInfoContext)FormContext(FormType.TechInfoForm);
            // The form shows technology 1053.
            Assert.Equal(1053, transport.TechId.Value);
            transport.OnBuyClick();
            // Boosted once the research runs on the server (its answer gives the research's id and times).
            session.Until(() => { using (var user = AppModel.ReadUser()) return transport.FreeBoost.Value && user.Technologies[1053].Id > 0; });
            transport.OnBoostClick();
            // HasActiveTechnology turning true ends the research before the send is tried again.
            session.Until(() => { using (var user = AppModel.ReadUser()) return user.Technologies.HasActiveTechnology(1053); });

            // Then the button opens the sending form: a caravan of money goes to the ally.
            Row(members, 3002).OnSendResources();
            session.Frames(3);
            // SendResourcesContext is internal, so both its InputSelectorValue field and its
            // OnSendResources method are reached by reflection.
            var send = FormContext(FormType.SendResourcesForm);
            ((IntProperty)send.GetType().GetField("InputSelectorValue").GetValue(send)).Set(500);
            send.GetType().GetMethod("OnSendResources").Invoke(send, null);
            session.Until(() => session.Server.Requests.Any(r => r.Method == "SendUnit"));
            // The amount goes out as a floating-point value, so the body holds 500.0.
            Assert.Contains("\"m\":500.0", session.Server.Requests.Single(r => r.Method == "SendUnit").Body);
            Assert.Empty(session.Errors);
            Assert.Empty(faults);
        }));

        /// <summary>
        /// Opens the completed alliance mission from the event selector. It checks that the outro
        /// is marked as shown on the server, then reads the mission's ratings and info tabs.
        /// </summary>
        [Fact]
        public void ShowsTheCompletedMissionOnce() => Isolated.Run(() => LoggedIn.Run(session =>
        {
            var faults = Faults();
            // The main scene's events button opens the selector; its alliance mission opens the form.
            session.Until(() => { using (var user = AppModel.ReadUser()) return user.Alliance.HasAlliance; });
            AppViewModel.Forms.Open(FormType.TournamentSelectorForm);
            session.Frames(3);
            var selector = LoggedIn.Opened<MilitaryTournamentSelectorForm>(f => f.IsOpened).Context;
            // The selector holds one alliance mission.
            Assert.Equal(1, selector.AllianceMissions.Count);
            ((GlobalEventAllianceMissionItemContext)selector.AllianceMissions[0]).Click();
            session.Frames(3);
            var mission = LoggedIn.Opened<MilitaryAllianceMissionForm>(f => f.IsOpened).Context;
            Assert.True(mission.MissionCompleted);

            // Its outro is shown once: the user's mission state goes to the server.
            session.Until(() => { using (var user = AppModel.ReadUser()) return user.Alliance.Missions.GetUserAllianceMission(501, 2).State == AllianceMissionState.OutroShown; });
            Assert.Equal((int)AllianceMissionState.OutroShown, (int)session.Server.State.GameData["aa"]["ms"][1]["s"]);

            mission.Tabs.TabIndex.Set((int)AllianceMissionContext.Tab.Ratings);
            session.Frames(2);
            // The ratings tab lists three members.
            Assert.Equal(3, ((AllianceMissionRatings)mission.Tabs[(int)AllianceMissionContext.Tab.Ratings]).Members.Count);
            // The info tab: a chest a step, each with the static bonus pack's prizes.
            mission.Tabs.TabIndex.Set((int)AllianceMissionContext.Tab.MissionInfo);
            session.Frames(2);
            var steps = ((AllianceMissionInfoContext)mission.Tabs[(int)AllianceMissionContext.Tab.MissionInfo]).StepBonusesList;
            // The info tab lists three steps, and each has a chest with at least one item.
            Assert.Equal(3, steps.Count);
            Assert.All(steps.Cast<AllianceMissionBonusItemContext>(), s => Assert.NotEmpty(s.Chest.Items));
            Assert.Empty(session.Errors);
            Assert.Empty(faults);
        }));

        /// <summary>
        /// Upgrades the alliance city and checks the technology order. Buys missing technology
        /// points, refreshes the city's points, and renames the city for gold.
        /// </summary>
        [Fact]
        public void UpgradesAndRenamesTheAllianceCity() => Isolated.Run(() => LoggedIn.Run(session =>
        {
            var faults = Faults();
            var cityInfo = AllianceInfo(OpenEmbassy(session)).AllianceCityInfo;
            // The city info is clicked only once it marks the city as the alliance's own.
            session.Until(() => cityInfo.IsOwnCity);
            cityInfo.OnClick();
            session.Frames(3);
            var city = LoggedIn.Opened<AllianceCityInfoForm>(f => f.IsOpened).Context.AllianceCityInfoTabContext;
            session.Until(() => city.Name.Value == "Wolfden");
            Assert.Equal(1, city.Level.Value);
            // The city starts at level 1 with 1500 cash.
            Assert.Equal(1500, city.AllianceCashCount.Value);

            // Once the upgrade is sent, the form is closed and reopened so that the city is read
            // anew; the city variable is reassigned to the new context.
            city.OnUpgrade();
            session.Until(() => session.Server.Requests.Any(r => r.Method == "UpgradeCity"));
            // The city's form reads the city anew when it opens again.
            AppViewModel.Forms.Close();
            session.Frames(3);
            cityInfo.OnClick();
            session.Frames(3);
            city = LoggedIn.Opened<AllianceCityInfoForm>(f => f.IsOpened).Context.AllianceCityInfoTabContext;
            session.Until(() => city.IsUpgradeCityInProgress);

            // A technology short of points offers them for gold.
            LoggedIn.Opened<AllianceCityInfoForm>(f => f.IsOpened).Context.Tabs.TabIndex.Set((int)AllianceCityInfoContext.Tab.Technologies);
            session.Frames(2);
            var technologies = LoggedIn.Opened<AllianceCityInfoForm>(f => f.IsOpened).Context.AllianceCityTechnologiesTabContext;
            session.Until(() => technologies.Technologies.Count == 2);
            // Assault drills' level 2 needs Bastions at level 1 first.
            technologies.Technologies.Cast<AllianceCityTechnologyItemContext>().First(t => t.TechTypeId.Value == 31).OnUpgrade();
            session.Until(() => LoggedIn.Opened<AllianceCityRequiredTechnologiesPopup>(p => p.IsOpened) != null);
            var required = LoggedIn.Opened<AllianceCityRequiredTechnologiesPopup>(p => p.IsOpened).Context;
            Assert.Equal(32, required.Technologies.Cast<AllianceCityRequiredTechnologyContext>().Single().TechTypeId.Value);
            required.ClosePopup();
            // Technology 32 lacks 20 points, so it offers them for gold. After the purchase is
            // confirmed, 40 gold remains.
            technologies.Technologies.Cast<AllianceCityTechnologyItemContext>().First(t => t.TechTypeId.Value == 32).OnUpgrade();
            session.Until(() => LoggedIn.Opened<PurchaseAllianceTechnologyPointsPopup>(p => p.IsOpened) != null);
            var points = LoggedIn.Opened<PurchaseAllianceTechnologyPointsPopup>(p => p.IsOpened).Context;
            Assert.Equal(20, points.RequiredTechnologyPoints.Value);
            points.OnPurchase();
            Confirm(session);
            session.Until(() => { using (var user = AppModel.ReadUser()) return user.Resources.Raw.GoldMoney == 40; });
            session.Until(() => session.Server.Requests.Any(r => r.Method == "BuyTechPoints"));
            session.Frames(3);
            // After the refresh, the city's technology points read 60.
            new AllianceRefreshCmd().Execute();
            session.Until(() => { using (var user = AppModel.ReadUser()) return user.Alliance.City.Resources.TechPoints == 60; });
            // The tab goes back to Info so that the rename runs on the info context.
            LoggedIn.Opened<AllianceCityInfoForm>(f => f.IsOpened).Context.Tabs.TabIndex.Set((int)AllianceCityInfoContext.Tab.Info);
            session.Frames(2);

            // The rename popup starts with the current name "Wolfden". After confirmation the gold
            // falls from 40 to 10.
            city.OnChangeName();
            session.Frames(3);
            var rename = LoggedIn.Opened<ChangeAllianceCityNamePopup>(p => p.IsOpened).Context;
            Assert.Equal("Wolfden", rename.NewName.Value);
            rename.NewName.Set("Wolf Keep");
            rename.OnRename();
            Confirm(session);
            session.Until(() => city.Name.Value == "Wolf Keep");
            using (var user = AppModel.ReadUser())
                Assert.Equal(10, user.Resources.Raw.GoldMoney);
            // The RenameCity body is parsed, and the new name sits under "o" and "n". Single also
            // checks that exactly one such call was made.
            Assert.Equal("Wolf Keep", (string)session.Server.Requests.Where(r => r.Method == "RenameCity").Select(r => JsonNode.Parse(r.Body)["o"]["n"]).Single());
            Assert.Empty(session.Errors);
            Assert.Empty(faults);
        }));

        /// <summary>
        /// The first argument sets a server rewrite before the session runs. It changes only
        /// GetAllianceCity's reply, so that two of the user's units stand in the city.
        /// </summary>
        [Fact]
        public void LoadsTheAllianceCityThatTwoUnitsOfOneMemberHold() => Isolated.Run(() => LoggedIn.Run(server => server.Rewrite = (method, reply) =>
        {
            // Two of the user's units, of 30 and 20 infantry, stand in the city.
            if (method != "GetAllianceCity")
                return reply;
            // The reply's first line is skipped, and the JSON after the first newline is parsed.
            var result = JsonNode.Parse(reply.Substring(reply.IndexOf('\n') + 1));
            // The units under "g" "wd" "u" are replaced by two of owner 1001, with 30 and 20 under
            // "1".
            result["g"]["wd"]["u"] = JsonNode.Parse("[{\"i\": 21, \"o\": 1001, \"t\": -1, \"u\": 0, \"ss\": {}, \"pt\": {\"t\": {\"t\": {\"1\": 30}}}},"
                + " {\"i\": 22, \"o\": 1001, \"t\": -1, \"u\": 0, \"ss\": {}, \"pt\": {\"t\": {\"t\": {\"1\": 20}}}}]");
            // The changed JSON is signed again with Reply.Sign, keyed by the method name followed
            // by the state's SocialId and GameAuthKey.
            return global::GameServer.Reply.Sign(result.ToJsonString(), method + server.State.SocialId + server.State.GameAuthKey);
        }, session =>
        {
            var faults = Faults();
            var cityInfo = AllianceInfo(OpenEmbassy(session)).AllianceCityInfo;
            session.Until(() => cityInfo.IsOwnCity);
            cityInfo.OnClick();
            session.Frames(3);
            // The stats keyed by 1001 appear once the city has been read. Their group counts must
            // sum to 30 + 20 = 50.
            session.Until(() => { using (var user = AppModel.ReadUser()) return user.Alliance.City.UserTroopsStats.ContainsKey(1001); });
            using (var user = AppModel.ReadUser())
                Assert.Equal(50, user.Alliance.City.UserTroopsStats[1001].AttackPowerByGroup.Values.Sum(s => s.Count));
            Assert.Empty(session.Errors);
            Assert.Empty(faults);
        }));

        /// <summary>
        /// Moves the city to a map place using the teleport item held. A second move without one
        /// offers the item for gold; the item bought is not used.
        /// </summary>
        [Fact]
        public void MovesTheAllianceCityOnTheMap() => Isolated.Run(() => LoggedIn.Run(session =>
        {
            var faults = Faults();
            var cityInfo = AllianceInfo(OpenEmbassy(session)).AllianceCityInfo;
            session.Until(() => cityInfo.IsOwnCity);
            cityInfo.OnClick();
            session.Frames(3);
            var city = LoggedIn.Opened<AllianceCityInfoForm>(f => f.IsOpened).Context.AllianceCityInfoTabContext;
            session.Until(() => city.Name.Value == "Wolfden");

            // The city's move button opens the map with the places a city may take; a place (the
            // map makes one for each empty slot in its view: the map's own answers) opens its menu,
            // which moves the city there.
            city.OnMoveCity();
            // The global map is reached through the main scene manager's context.
            var map = AppViewModel<MainSceneManager>.Impl.Context.GlobalMap;
            session.Until(() => map.ShowAllianceCityPlaces && map.Enabled);
            // A place context is built by hand at (33, 25), as the map would build one for an
            // empty slot, and its menu is opened.
            var place = new GlobalMapAllianceCityPlaceContext();
            place.Set(new GlobalMapAllianceCityPlaceContext.State(new MapPos(33, 25)));
            place.OpenMenu();
            session.Until(() => LoggedIn.Opened<GlobalMapAllianceCityPlacePopup>(p => p.IsOpened) != null);
            var menu = LoggedIn.Opened<GlobalMapAllianceCityPlacePopup>(p => p.IsOpened).Context;
            // The menu is not in build mode, so its click opens the teleport popup for the
            // existing city.
            Assert.False(menu.IsBuildMode);
            menu.OnClick();
            session.Until(() => LoggedIn.Opened<AllianceCityTeleportPopup>(p => p.IsOpened) != null);
            var teleport = LoggedIn.Opened<AllianceCityTeleportPopup>(p => p.IsOpened).Context;
            // The popup starts from the city's current position (30, 22).
            Assert.Equal(new MapPos(30, 22), teleport.CurrentMapPos.GetPos());
            teleport.OnMove();
            session.Until(() => LoggedIn.Opened<AllianceCityTeleportationAlertPopup>(p => p.IsOpened) != null);
            // The move uses up the held teleport, so the model counts 0. The server's "bm" "bmi"
            // entry "13000" is gone.
            using (var user = AppModel.ReadUser())
                Assert.Equal(0, user.BlackMarket.GetItemsCount((int)BlackMarketItemId.AllianceCityTeleport));
            Assert.Null(session.Server.State.GameData["bm"]["bmi"]["13000"]);

            // The city's info reads the city at its new place.
            AppViewModel.Forms.Open(FormType.AllianceCityInfoForm, null);
            session.Until(() => { using (var user = AppModel.ReadUser()) return user.Alliance.City.MapPos.X == 33; });

            // A second move, with no teleport left, offers one for gold; the one bought waits
            // out the moves' period (12 hours).
            place.Set(new GlobalMapAllianceCityPlaceContext.State(new MapPos(35, 27)));
            place.OpenMenu();
            session.Until(() => LoggedIn.Opened<GlobalMapAllianceCityPlacePopup>(p => p.IsOpened) != null);
            LoggedIn.Opened<GlobalMapAllianceCityPlacePopup>(p => p.IsOpened).Context.OnClick();
            session.Until(() => LoggedIn.Opened<AllianceCityTeleportPopup>(p => p.IsOpened) != null);
            LoggedIn.Opened<AllianceCityTeleportPopup>(p => p.IsOpened).Context.OnMove();
            session.Until(() => LoggedIn.Opened<Popup<MilitaryTeleportationUnavailablePopupContext>>(p => p.IsOpened) != null);
            var offer = LoggedIn.Opened<Popup<MilitaryTeleportationUnavailablePopupContext>>(p => p.IsOpened).Context;
            Assert.Equal("Alliance city teleport", offer.Name.Value);
            offer.BuyAndUse();
            Confirm(session);
            // The bought teleport stays in the model, counted as 1. After ten more frames,
            // TeleportCity must still have been sent only once.
            session.Until(() => { using (var user = AppModel.ReadUser()) return user.BlackMarket.GetItemsCount((int)BlackMarketItemId.AllianceCityTeleport) == 1; });
            session.Frames(10);
            Assert.Single(session.Server.Requests, r => r.Method == "TeleportCity");
            Assert.Empty(session.Errors);
            Assert.Empty(faults);
        }));

        /// <summary>
        /// Lists the alliance's two towers by level, opens the first, and adds member 3003 to those
        /// allowed to return its troops.
        /// </summary>
        [Fact]
        public void ListsTheAlliancesTowersAndWhoReturnsTheirTroops() => Isolated.Run(() => LoggedIn.Run(session =>
        {
            var faults = Faults();
            AllianceInfo(OpenEmbassy(session)).OnEmittersOpen();
            session.Frames(3);
            var towers = LoggedIn.Opened<MilitaryAllianceEmittersForm>(f => f.IsOpened).Context;
            // Both towers arrive asynchronously, so the count is polled.
            session.Until(() => towers.Emitters.Count == 2);
            // Sorted by level: the level 2 tower first, read whole from the server.
            var first = (MilitaryEmittersListItemContext)towers.Emitters[0];
            // The first row is the level 2 tower. Its full info, shown through ShowHiddenInfo,
            // arrives later than the list.
            session.Until(() => first.Name.Value == "North ridge tower" && first.ShowHiddenInfo);
            Assert.Equal(1, ((MilitaryEmittersListItemContext)towers.Emitters[1]).Level.Value);
            // Faults is checked here as well, so an exception from loading the towers fails the
            // test before the tower opens.
            Assert.Empty(faults);

            // The tower's garrison tab chooses who may return the attackers' troops.
            first.OnClick();
            session.Frames(3);
            var tower = LoggedIn.Opened<MilitaryEmitterInfoForm>(f => f.IsOpened).Context;
            tower.EmitterGarrison.OnOpenReturnBackRights();
            session.Frames(3);
            var rights = LoggedIn.Opened<TowerTroopsPermissionsForm>(f => f.IsOpened).Context;
            // Each of the three members has a row in the rights form.
            Assert.Equal(3, rights.Members.Count);
            var recruit = rights.Members.Cast<MemberPermissionListItemContext>().First(m => m.MemberId == 3003);
            // Checking 3003 and saving sends the list [3002,3003], so 3002 was already allowed.
            recruit.OnCheckClick();
            rights.OnSaveChanges();
            session.Until(() => { using (var user = AppModel.ReadUser()) return user.Alliance.Towers.MembersPermittedToReturnTowerTroops.Contains(3003); });
            Assert.Contains("[3002,3003]", session.Server.Requests.Single(r => r.Method == "SetMembersPermittedToReturnTowerTroops").Body);
            Assert.Empty(session.Errors);
            Assert.Empty(faults);
        }));

        /// <summary>
        /// Applies one buff to the own alliance from the header's effects. Then applies one debuff
        /// to the alliance named "Red Dawn" from the bonuses list.
        /// </summary>
        [Fact]
        public void AppliesTacticsEffectsToTheOwnAllianceAndARival() => Isolated.Run(() => LoggedIn.Run(session =>
        {
            var faults = Faults();
            // The alliance header's effects: two buffs can be given, one is active.
            var effects = AllianceInfo(OpenEmbassy(session)).AllianceInfoHeader.Effects;
            // Two buffs can be given and one is active; the available count is polled first.
            session.Until(() => effects.AvailableBuffCount.Value == 2);
            Assert.Equal(1, effects.BuffCount.Value);
            // Its popup lists the active buff.
            effects.OpenEffectsPopup();
            session.Frames(3);
            var active = LoggedIn.Opened<AllianceEffectsPopup>(p => p.IsOpened).Context;
            // IsOwnAllliance is the member's name as declared.
            Assert.True(active.IsOwnAllliance);
            Assert.Equal(1, active.BuffList.Count);
            // Its change button opens the own alliance's buffs; one is applied.
            active.OnChangeEffectsClick();
            session.Frames(3);
            var own = LoggedIn.Opened<AllianceEffectsForm>(f => f.IsOpened).Context;
            Assert.True(own.IsPositiveEffects);
            // Effect 2's increase selects it; after the apply call the alert is closed with its
            // first button.
            own.Effects.Cast<EffectItemExtendedContext>().First(e => e.Id == 2).OnIncreaseClick();
            own.OnApplyClick();
            session.Until(() => session.Server.Requests.Any(r => r.Method == "AllianceTactics.ApplyEffects"));
            Answer(session, 0);
            // The refresh brings effect type 2 into the active effects of alliance 501.
            new AllianceRefreshCmd().Execute();
            session.Until(() => { using (var user = AppModel.ReadUser()) return user.Alliance.Tactics.GetActiveEffects(501).Any(e => e.TypeId == 2); });
            session.Frames(3);
            // The clan bonuses list holds three alliances once loaded.
            effects.OpenClanBonuses();
            session.Frames(3);
            var bonuses = LoggedIn.Opened<ClanBonusesForm>(f => f.IsOpened).Context.Bonuses;
            session.Until(() => bonuses.Items.Count == 3);

            // A rival's row opens its effects; one debuff is chosen and applied.
            bonuses.Items.Cast<ClanBonusItemContext>().First(i => i.AllianceName.Value == "Red Dawn").OpenEffectsForm();
            session.Frames(3);
            var form = LoggedIn.Opened<AllianceEffectsForm>(f => f.IsOpened).Context;
            Assert.False(form.IsPositiveEffects);
            Assert.Equal(2, form.Effects.Count);
            // Selecting effect 3 sets HasSelectedItems; the apply's body then lists "e":[3].
            form.Effects.Cast<EffectItemExtendedContext>().First(e => e.Id == 3).OnIncreaseClick();
            Assert.True(form.HasSelectedItems);
            form.OnApplyClick();
            session.Until(() => session.Server.Requests.Any(r => r.Method == "AllianceTactics.ApplyEffects"));
            Answer(session, 0);
            Assert.Contains("\"e\":[3]", session.Server.Requests.Last(r => r.Method == "AllianceTactics.ApplyEffects").Body);
            // The note for alliance 502 is read without a wait, since the alert was answered after
            // the call went out. It must hold exactly one effect of type 3.
            Assert.Single(AppModel.AllianceNotes[502].ActiveTacticsEffects, e => e.TypeId == 3);
            Assert.Empty(session.Errors);
            Assert.Empty(faults);
        }));

        /// <summary>
        /// With two invitations in the state, one is declined and the other accepted. The server
        /// then holds the accepting alliance and no invitations.
        /// </summary>
        [Fact]
        public void DeclinesOneInvitationAndAcceptsAnother() => Isolated.Run(() => LoggedIn.Run(session =>
        {
            var faults = Faults();
            var embassy = OpenEmbassy(session, false);
            embassy.Tabs.TabIndex.Set((int)EmbassyContext.Tab.Alliances);
            session.Frames(2);
            var alliances = (AlliancesTabContext)embassy.Tabs[(int)EmbassyContext.Tab.Alliances];
            alliances.Tabs.TabIndex.Set((int)AlliancesTabContext.Tab.EnterToAlliance);
            var list = (EnterImmediatelyTabContext)alliances.Tabs[(int)AlliancesTabContext.Tab.EnterToAlliance];
            // Invitation rows share the list with other alliances and are told apart by
            // IsInvitation.
            session.Until(() => list.Alliances.Cast<AllianceListItemContext>().Count(a => a.IsInvitation) == 2);
            var invitations = list.Alliances.Cast<AllianceListItemContext>().Where(a => a.IsInvitation).ToList();

            // Removing 503's invitation leaves one in the model, and accepting 502's fills the
            // server's "aa" "i".
            invitations.Single(i => i.AllianceId == 503).OnRemoveInvite();
            session.Until(() => { using (var user = AppModel.ReadUser()) return user.Alliance.UserAllianceInvitations.Count == 1; });
            invitations.Single(i => i.AllianceId == 502).OnAcceptInvite();
            session.Until(() => session.Server.State.GameData["aa"]["i"] != null);
            // The server makes the user a recruit of the inviting alliance, and has no invitation left.
            Assert.Equal(502, (long)session.Server.State.GameData["aa"]["i"]);
            // After the accept, the server's "aa" "n" array is empty.
            Assert.Empty(session.Server.State.GameData["aa"]["n"].AsArray());
            Assert.Empty(session.Errors);
            Assert.Empty(faults);
        }, state =>
        {
            // WithoutAlliance runs first because it resets "n" to an empty array; the two
            // invitations must be written after it.
            WithoutAlliance(state);
            state.GameData["aa"]["n"] = new JsonArray(
                new JsonObject { ["i"] = 502L, ["u"] = 3101L, ["d"] = "2026-12-10T00:00:00.000Z" },
                new JsonObject { ["i"] = 503L, ["u"] = 3001L, ["d"] = "2026-12-11T00:00:00.000Z" });
        }));

        /// <summary>
        /// The user of the data files without the alliance.
        /// </summary>
        internal static void WithoutAlliance(global::GameServer.State state)
        {
            // The whole "aa" object is replaced, so anything else it held in the data files is
            // dropped. Only the four empty arrays "a", "n", "e" and "ms" remain.
            state.GameData["aa"] = new JsonObject { ["a"] = new JsonArray(), ["n"] = new JsonArray(), ["e"] = new JsonArray(), ["ms"] = new JsonArray() };
        }

        /// <summary>
        /// Confirms the gold purchase that the open confirmation asks for.
        /// </summary>
        internal static void Confirm(LoggedIn session)
        {
            // If no purchase confirmation is open after three frames, Opened returns null and
            // reading Context throws.
            session.Frames(3);
            LoggedIn.Opened<PurchaseConfirmationPopup>(p => p.IsOpened).Context.OnOkClick();
        }

        /// <summary>
        /// The exceptions that the program's own log reports from here on (a refresh or a
        /// command's callback that threw).
        /// </summary>
        internal static List<string> Faults()
        {
            // Each call adds a new handler and its own list. Only lines logged after the call and
            // containing "Exception:" are kept, and the lock serialises appends to the list.
            var faults = new List<string>();
            UnityLogger.LogAdded += line =>
            {
                if (line.Contains("Exception:"))
                    lock (faults)
                        faults.Add(line);
            };
            return faults;
        }

        /// <summary>
        /// The embassy building's tap (SectorBuildingInfoContext), once the alliance came in.
        /// </summary>
        internal static MilitaryEmbassyContext OpenEmbassy(LoggedIn session, bool hasAlliance = true)
        {
            // The wait matches HasAlliance to the expected value, then the building found by
            // GetBuildingByType(101, 0) is opened, as a tap on it would.
            session.Until(() => { using (var user = AppModel.ReadUser()) return user.Alliance.HasAlliance == hasAlliance; });
            using (var user = AppModel.ReadUser())
                AppViewModel.Forms.OpenBuilding(new UserRef<SceneObject>(user, user.Sector.GetBuildingByType(101, 0)));
            session.Frames(4);
            var embassy = LoggedIn.Opened<MilitaryEmbassyForm>(f => f.IsOpened).Context;
            // With an alliance, the form is returned only once its member count has been filled
            // in; without one, the wait ends at once.
            session.Until(() => !hasAlliance || AllianceInfo(embassy).MembersQuantity.Value != null);
            return embassy;
        }

        /// <summary>
        /// The open form's context (SendResourcesContext is internal to the game).
        /// </summary>
        internal static object FormContext(FormType type)
        {
            // Several public properties can share the name Context when a subclass hides one, so
            // GetProperty by name could be ambiguous. All of them are read, and the first non-null
            // value is taken.
            var form = LoggedIn.Opened<IFormState>(f => f.Type == type && f.IsOpened);
            return form.GetType().GetProperties().Where(p => p.Name == "Context").Select(p => p.GetValue(form)).First(c => c != null);
        }

        /// <summary>
        /// Casts the embassy's alliance info tab to the military control; the cast throws if that
        /// tab holds another type.
        /// </summary>
        internal static MilitaryAllianceInfoControl AllianceInfo(EmbassyContext embassy)
        {
            return (MilitaryAllianceInfoControl)embassy.Tabs.ElementAt((int)EmbassyContext.Tab.AllianceInfo);
        }

        /// <summary>
        /// The alliance info's members button.
        /// </summary>
        internal static MilitaryClanMembersFormContext OpenMembers(LoggedIn session)
        {
            // The members form is returned only once its list has at least one row.
            AllianceInfo(OpenEmbassy(session)).OnMembersOpen();
            session.Frames(3);
            var form = LoggedIn.Opened<MilitaryAllianceMembersForm>(f => f.IsOpened).Context;
            session.Until(() => form.Members.Members.Count > 0);
            return form;
        }

        /// <summary>
        /// First throws if no row belongs to the user id, so callers use it only while that member
        /// is listed.
        /// </summary>
        internal static MilitaryClanMemberListItemContext Row(MilitaryClanMembersFormContext form, long userId)
        {
            return form.Members.Members.Cast<MilitaryClanMemberListItemContext>().First(m => m.Member.UserId == userId);
        }

        /// <summary>
        /// Returns null when the user id is not a member. The read is disposed before the member is
        /// returned.
        /// </summary>
        internal static AllianceMember Member(long userId)
        {
            using (var user = AppModel.ReadUser())
                return user.Alliance.Membership.GetMember(userId);
        }

        /// <summary>
        /// The tab bar's binding sets the form's TabIndex.
        /// </summary>
        internal static void Tab(LoggedIn session, MilitaryClanMembersFormContext form, MilitaryClanMembersFormContext.Tabs tab)
        {
            // TabIndex is a non-public instance field, read by reflection and set as the tab bar's
            // binding would set it.
            var index = (IntProperty)typeof(MilitaryClanMembersFormContext).GetField("TabIndex", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
            index.Set((int)tab);
            session.Frames(2);
        }

        /// <summary>
        /// Presses the open alert's button (0 the first).
        /// </summary>
        internal static void Answer(LoggedIn session, int button)
        {
            // Any button other than 0 presses the alert's second button.
            session.Frames(3);
            var alert = LoggedIn.Opened<AlertPopup>(p => p.IsOpened).Context;
            if (button == 0)
                alert.FirstButtonClickCallback();
            else
                alert.SecondButtonClickCallback();
        }
    }
}
