/*
 * Backs one row of an alliance member list. Set takes the viewing user and a member and fills
 * bindable properties that decide what the row shows and which menu actions it offers. It also
 * stores the member, alliance id and user note that the On* handlers read later. If the app is
 * inactive, the member is null or no user note exists for them, the row goes into a not-found
 * state and those stored fields keep their earlier values. Every handler except OnOpenRanksSetting
 * closes the menu first, and only OnRemove checks the stored note for null, so Set has to succeed
 * before the others run.
 */
using Assets.Core.Model;
using Assets.Core.Model.Common.Events;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Alliances.Commands;
using Assets.Core.Model.Gameplay.Alliances.Data;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Users.Notes;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Misc;
using Assets.Core.ViewModel.Common.Navigation;
using Assets.Mobile.ViewModel.Base.Controls;
using Assets.Mobile.ViewModel.Base.Forms.MailDialog;
using Assets.Mobile.ViewModel.Base.Forms.SendResources;
using Assets.Mobile.ViewModel.Base.Forms.TroopsSending;
using Assets.Mobile.ViewModel.Base.Helpers.TroopsHelpers;
using Assets.Mobile.ViewModel.Base.Popups;

namespace Assets.Mobile.ViewModel.Base.Forms.Embassy.Members
{
    public class AllianceMembersListItemContext : SimpleContext, ISettableContext2<AllianceMembersListItemContext.Params>
    {
        public enum Colors
        {
            Green,
            Yellow,
            Red
        }

        /// <summary>
        /// Thresholds in minutes for GetWereConnectedString: one minute, 60 for one hour, 1440 for
        /// one day and 4320 for three days.
        /// </summary>
        public enum TimesRank
        {
            AgoMoreOneMinute = 1,
            AgoMoreOneHour = 60,
            AgoMoreOneDay = 1440,
            AgoMoreThreeDays = 4320
        }

        /// <summary>
        /// Input for the ISettableContext2 Set. This class reads only Member and AllianceId, while
        /// the Nords permission subclass also reads both flags.
        /// </summary>
        public class Params
        {
            public AllianceMember Member;
            public long AllianceId;
            public bool HasReturnAttackPermission;
            public bool HasReturnFromSlotPermission;
        }

        private UserNote _userNote;
        private long _allianceId;
        public readonly UserNoteContext User = new UserNoteContext();
        public readonly StringProperty WereConnected = new StringProperty();
        public readonly IntProperty ColorIndex = new IntProperty();
        public readonly BoolProperty IsYou = new BoolProperty();
        public readonly BoolProperty IsObserverMember = new BoolProperty();
        public readonly BoolProperty IsAdmin = new BoolProperty();
        public readonly BoolProperty IsMenuOpened = new BoolProperty();
        public readonly StringProperty RankImage = new StringProperty();
        public readonly BoolProperty IsDeleting = new BoolProperty();
        public readonly BoolProperty IsObserverAdmin = new BoolProperty();
        public readonly BoolProperty IsShowMenu = new BoolProperty();
        public readonly BoolProperty IsShowSetRank = new BoolProperty();
        public readonly BoolProperty UserNotFound = new BoolProperty();
        public readonly BoolProperty CanBeShown = new BoolProperty();

        public EventNoExcept OnChange = new EventNoExcept(null);

        public AllianceMember Member { get; private set; }

        /// <summary>
        /// Falls back to Trainee when no member has been stored, so OnRemoveYourself can still pick
        /// a message.
        /// </summary>
        public AllianceMemberRankId Rank
        {
            get { return Member == null ? AllianceMemberRankId.Trainee : Member.RankId; }
        }

        public virtual void Set(UserReadGuard user, Params data)
        {
            Set(user, data.Member, data.AllianceId);
        }

        public AllianceMembersListItemContext Set(UserReadGuard user, AllianceMember member, long allianceId)
        {
            UserNote userNote;
            // The assignment inside the condition runs only after the first two checks pass. This
            // branch leaves Member, ColorIndex, RankImage and CanBeShown as they were.
            if (!AppModel.IsActive || member == null || (userNote = AppModel.UserNotes[member.UserId]) == null)
            {
                User.Set(null);
                WereConnected.Set(string.Empty);
                IsYou.Set(false);
                IsObserverMember.Set(true);
                IsAdmin.Set(false);
                IsMenuOpened.Set(false);
                IsDeleting.Set(false);
                IsObserverAdmin.Set(false);
                IsShowMenu.Set(false);
                IsShowSetRank.Set(false);
                UserNotFound.Set(true);
                return this;
            }

            Member = member;
            _allianceId = allianceId;
            _userNote = userNote;

            bool isMemberLeader = member.RankId == AllianceMemberRankId.Leader;
            bool isUser = user.Id == member.UserId;

            UserNotFound.Set(false);
            User.Set(_userNote);
            // True only on the viewer's own row while their alliance is being deleted.
            IsDeleting.Set(isUser && user.Alliance.HasAlliance && user.Alliance.DeletionInProgress);
            // During deletion the viewer still counts as a member, so the last-visit text keeps
            // showing. Otherwise membership means the list is the viewer's own alliance.
            IsObserverMember.Set(IsDeleting || user.Alliance.HasAlliance && allianceId == user.Alliance.Id);
            // ColorIndex is only updated on this path, because GetWereConnectedString is where it
            // is set.
            WereConnected.Set(!IsObserverMember ? string.Empty : GetWereConnectedString(user, member));
            // A Leader viewer administers every row of their own alliance, and a Deputy only rows
            // below Deputy; a Deputy looking at another Deputy gets false. The HasValue checks
            // keep a null rank from matching through GetValueOrDefault.
            bool isObserverAdmin = !IsDeleting && user.Alliance.HasAlliance && allianceId == user.Alliance.Id
                                   && ((user.Alliance.UserRankId.GetValueOrDefault() == AllianceMemberRankId.Leader
                                   && user.Alliance.UserRankId.HasValue)
                                   || (user.Alliance.UserRankId.GetValueOrDefault() == AllianceMemberRankId.Deputy
                                   && user.Alliance.UserRankId.HasValue
                                   && member.RankId != AllianceMemberRankId.Deputy
                                   && member.RankId != AllianceMemberRankId.Leader));
            IsYou.Set(IsDeleting ? false : isUser);
            // Marks the row of a member ranked Leader, except the viewer's own row, and is false
            // during deletion.
            IsAdmin.Set(!IsDeleting && isMemberLeader != false && !isUser);
            // The menu appears only on other members' rows in the viewer's own alliance. It needs
            // an active map state (at or below ActiveMoving in enum order), unless the viewer
            // administers the row.
            IsShowMenu.Set(!IsDeleting && user.Alliance.HasAlliance && allianceId == user.Alliance.Id && !isUser
                           && (_userNote.MapStateId <= Core.Model.Gameplay.Map.MapStateId.ActiveMoving || isObserverAdmin));
            IsObserverAdmin.Set(isObserverAdmin);
            // The image key is the enum name, for example "Leader".
            RankImage.Set(Member.RankId.ToString());
            return this;
        }

        /// <summary>
        /// Example: a last visit 3060 minutes ago is over 1440 and under 4320, so ColorIndex
        /// becomes 1 and the text is "2" plus the days suffix. Exactly 1440 minutes falls to the
        /// hours branch, where time.Hours is 0 and is shown as 1.
        /// </summary>
        private string GetWereConnectedString(UserReadGuard user, AllianceMember member)
        {
            // This returns before the ColorIndex reset, so a member with no visit date keeps the
            // previous colour.
            if (member.LastVisitDate == null)
                return Localizer.Instance.Localize("forms-allianceMembers-lost");

            var time = user.Normalization.Time - member.LastVisitDate.Value;
            string timeText;
            int value;

            // Visits under a day keep colour index 0.
            ColorIndex.Set(0);
            if (time.TotalMinutes > (double)TimesRank.AgoMoreOneDay)
            {
                // From 4320 minutes upward the index is 2.
                ColorIndex.Set(time.TotalMinutes < (double)TimesRank.AgoMoreThreeDays ? 1 : 2);
                // Day counts of 1 or less show as 1, so 30 hours (1.25 days) reads "1".
                value = (int)time.TotalDays <= 1 ? 1 : (int)time.TotalDays;
                timeText = $"{value}{Localizer.Instance.Localize("command_timeString_days")}";
            }
            else if (time.TotalMinutes >= (double)TimesRank.AgoMoreOneHour)
            {
                // Uses the hours component, not the total; 90 minutes gives 1.
                value = time.Hours <= 1 ? 1 : time.Hours;
                timeText = $"{value}{Localizer.Instance.Localize("command_timeString_hours")}";
            }
            else if (time.TotalMinutes >= (double)TimesRank.AgoMoreOneMinute)
            {
                value = time.Minutes <= 1 ? 1 : time.Minutes;
                timeText = $"{value}{Localizer.Instance.Localize("command_timeString_minutes")}";
            }
            else
            {
                // Under one minute counts as online and keeps colour index 0.
                return Localizer.Instance.Localize("forms-allianceMembers-online");
            }

            // timeText is the number joined to the localized unit, for example "5" plus the days
            // suffix.
            return Localizer.Instance.Localize("forms-allianceMembers-wereConnected", timeText);
        }

        /// <summary>
        /// Gives the inverse of IsYou, which Set forces to false during deletion.
        /// </summary>
        public bool CheckIfCanBeShownByWizard()
        {
            CanBeShown.Set(!IsYou);
            return CanBeShown;
        }

        public void OnSendMessage()
        {
            IsMenuOpened.Set(false);
            // Opens the mail dialog addressed to the stored note's user id.
            AppViewModel.Forms.Open(FormType.MailDialogForm, new MailDialogContext.State {UserId = _userNote.Id});
        }

        public void OnRemoveMember()
        {
            IsMenuOpened.Set(false);
            // The row may show another member by the time the answer comes.
            var member = Member;
            AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("popups-allianceMembers-removeMemberConfirm"),
                DialogResult.Yes | DialogResult.No, callback: result =>
                {
                    if (result != DialogResult.Yes)
                        return;

                    // OnChange is only enqueued when the removal command succeeds.
                    new RemoveFromAllianceCmd(member).IfOk(cmd =>
                    {
                        if (OnChange != null)
                            OnChange.Enqueue();
                    }).Execute();
                }, buttonColor: ButtonColor.Red);
        }

        /// <summary>
        /// A Leader sees the alliance-removal text instead. Both answers run the same
        /// LeaveAllianceCmd, using the alliance id read when the user confirms.
        /// </summary>
        public void OnRemoveYourself()
        {
            IsMenuOpened.Set(false);
            AppViewModel.Dialogs.OpenMessageBox(
                Localizer.Instance.Localize(Rank != AllianceMemberRankId.Leader
                    ? "popups-allianceMembers-removeYourselfConfirm"
                    : "popups-allianceMembers-removeAllianceConfirm"),
                DialogResult.Yes | DialogResult.No, callback: result =>
                {
                    if (result != DialogResult.Yes)
                        return;

                    using (var user = AppModel.ReadUserOrUseCurrent())
                        new LeaveAllianceCmd(user.Alliance.Id).Execute();
                }, buttonColor: ButtonColor.Red);
        }

        public void OnRemove()
        {
            IsMenuOpened.Set(false);
            if (_userNote == null)
                return;

            // Compares against the app's current user id to decide between leaving and removing
            // someone else.
            if (_userNote.Id == AppModel.UserId)
            {
                OnRemoveYourself();
                return;
            }

            OnRemoveMember();
        }

        public void OnSetRank()
        {
            IsMenuOpened.Set(false);
            if (AppModel.IsActive == false)
                return;

            using (var user = AppModel.ReadUser())
            {
                // The viewer cannot change their own rank.
                if (_userNote.Id == user.Id)
                    return;
            }

            // OnClose enqueues OnChange however the popup closes, so the owner reloads either way.
            AppViewModel.Popups.Open(PopupType.ChangeRankPopup, new ChangeRankContext.State {OnClose = () => OnChange.Enqueue(), Rank = Member.RankId, UserId = _userNote.Id});
        }

        public void OnToggleMenu()
        {
            IsMenuOpened.Set(!IsMenuOpened);
        }

        public void OnRestoreAlliance()
        {
            IsMenuOpened.Set(false);
            // The restore command only runs when the note carries an alliance id.
            if (_userNote.AllianceId != null)
                new CancelDeleteAllianceCmd(_userNote.AllianceId.Value).Execute();
        }

        public void OnOpenRanksSetting()
        {
            if (AppModel.IsActive == false)
                return;

            IsMenuOpened.Set(false);
            using (var user = AppModel.ReadUser())
            {
                // Opens only for the alliance stored by the last successful Set, when it is the
                // viewer's own.
                if (user.Alliance.HasAlliance == false || user.Alliance.Id != _allianceId)
                    return;
            }

            AppViewModel.Forms.Open(FormType.RankPermissionsListForm);
        }

        public void OnSendResources()
        {
            IsMenuOpened.Set(false);
            SendResourcesContext.CheckAndOpenSendResources(_userNote.Id);
        }

        public void OnSendUnits()
        {
            IsMenuOpened.Set(false);

            using (var user = AppModel.ReadUserOrUseCurrent())
            {
                // Stops here unless the helper finds the viewer on the map.
                if (!TroopsSendingHelper.IfUserOnMap(user))
                    return;
            }

            // Opens troop sending as a reinforcement from the viewer to this member, with every
            // troop kind in the filter.
            AppViewModel.Forms.Open(FormType.TroopsSendingForm, new TroopsSendingContext.State
            {
                FilterSettings = new TroopsFilterHelper.FilterSettings
                {
                    OwnerId = AppModel.UserId,
                    TargetId = Member.UserId,
                    MapObjTypeId = Core.Model.Gameplay.Units.MapObjectTypeId.UserOrLocation,
                },
                Filter = new TroopsFilterHelper.Filter
                {
                    CategoryFilter = TroopsFilterCategories.ThisUserAll,
                    KindIdfilter = Core.Model.Gameplay.Common.SceneObjectTypes.Info.TroopsKindId.All
                },
                OrderId = Core.Model.Gameplay.Troops.TroopsOrderId.Reinforcement,
                SelectedSectorTroopsPayload = null,
                SelectedBunkerTroops = null
            });
        }
    }
}
