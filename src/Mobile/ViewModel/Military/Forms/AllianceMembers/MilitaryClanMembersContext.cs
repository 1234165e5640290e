/*
 * Builds the member list for an alliance shown in a military form. For the player's own alliance
 * it uses local membership data; for any other id it fills the list from an AllianceVisitCmd
 * result. Members are then filtered by the search text against user-note sector names and sorted
 * by the option picked in the drop-down. _dropDownData maps drop-down positions to sort values,
 * and DropDownIndex holds the chosen position; UpgradeDropDown rebuilds both. SetAllianceId and
 * SetIfClanIsYour set the state that the base-class Subscribe and Refresh calls read. While the
 * alliance is being deleted, the list gives way to a countdown updated on normalized-time ticks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Core.Dependencies.Utility;
using Assets.Core.Model;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay.Alliances;
using Assets.Core.Model.Gameplay.Alliances.Commands;
using Assets.Core.Model.Gameplay.Alliances.Data;
using Assets.Core.Model.Gameplay.Map;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Gameplay.Users.Notes;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Misc;
using Assets.Core.ViewModel.Common.Navigation;
using Assets.Mobile.ViewModel.Base.Controls.DropDown;
using Assets.Mobile.ViewModel.Base.Forms.Embassy.Members;
using Assets.Mobile.ViewModel.Base.Popups;

namespace Assets.Mobile.ViewModel.Military.Forms.AllianceMembers
{
    public class MilitaryClanMembersContext : Assets.Core.ViewModel.Common.Contextes.RefreshableContext
    {
        public readonly ContextList<MilitaryClanMemberListItemContext> Members = new ContextList<MilitaryClanMemberListItemContext>();
        /// <summary>
        /// Flipped rather than assigned, so each change of value acts as a signal; it is toggled on
        /// enable, after a search and after each show-me press.
        /// </summary>
        public readonly Assets.Core.ViewModel.Common.Contextes.Core.BoolProperty ResetVloc = new BoolProperty();
        public readonly Assets.Core.ViewModel.Common.Contextes.Core.BoolProperty ShowCountdown = new BoolProperty();
        public readonly Assets.Core.ViewModel.Common.Contextes.Core.BoolProperty ButtonWriteToAll = new BoolProperty();
        public readonly Assets.Core.ViewModel.Common.Contextes.Core.BoolProperty ButtonShowMe = new BoolProperty();
        public readonly Assets.Core.ViewModel.Common.Contextes.Core.BoolProperty NoMembers = new BoolProperty();
        public readonly Assets.Core.ViewModel.Common.Contextes.Core.BoolProperty IsYourAlliance = new BoolProperty();
        public readonly Assets.Core.ViewModel.Common.Contextes.Core.StringProperty ButtonWriteToAllText = new StringProperty();
        public readonly Assets.Core.ViewModel.Common.Contextes.Core.StringProperty ButtonShowMeText = new StringProperty();
        public readonly Assets.Core.ViewModel.Common.Contextes.Core.StringProperty FilterString = new StringProperty();
        public readonly Assets.Core.ViewModel.Common.Contextes.Core.StringProperty Countdown = new StringProperty();
        public readonly Assets.Mobile.ViewModel.Base.Controls.UserNoteContext ClanLeader = new Assets.Mobile.ViewModel.Base.Controls.UserNoteContext();
        public readonly Assets.Mobile.ViewModel.Base.Controls.DropDown.DropDownContext DropDown = new Assets.Mobile.ViewModel.Base.Controls.DropDown.DropDownContext();

        /// <summary>
        /// _showMeFlag starts true, so the first show-me press narrows the list to the player's own
        /// entry.
        /// </summary>
        public MilitaryClanMembersContext()
            : base()
        {
            this._dropDownData = new System.Collections.Generic.List<int>();
            this._showMeFlag = true;
        }

        protected override void Initialize(Assets.Core.Model.Gameplay.UserReadGuard user)
        {
            this.UpgradeDropDown(user);
        }

        protected override void OnEnabled()
        {
            this.ResetVloc.Set(!this.ResetVloc.Value);
            this.ButtonShowMeText.SetLocalizedValue("forms-allianceMembersForm-showMe");
            this._showMeFlag = true;
            // Attached on enable and detached on disable. Removing works because a new delegate
            // for the same method and target compares equal to the one added.
            this.DropDown.OnItemSelected += new Action(OnIndexChanged);
            this.FilterString.Set(string.Empty);
        }

        protected override void OnDisabled()
        {
            this.DropDown.OnItemSelected -= new Action(OnIndexChanged);
        }

        /// <summary>
        /// Stores the position, not the sort type, and marks the context dirty so the next Refresh
        /// re-sorts through GetMembers.
        /// </summary>
        protected void OnIndexChanged()
        {
            this.DropDownIndex = this.DropDown.Index;
            this.MarkAsDirty();
        }

        protected override void Subscribe(Assets.Core.Model.Gameplay.UserReadGuard user)
        {
            // Normalized-time ticks are only needed for the deletion countdown. RefreshOwnAlliance
            // resubscribes whenever ShowCountdown changes, so this branch follows it.
            if( this.ShowCountdown )
            {
                this.Subscriber.EnableOnNormalized(user);
            }

            // MembersChanged is only tracked when the shown alliance is the player's own; a
            // foreign list is loaded once per refresh.
            if (user.Alliance.HasAlliance
                && user.Alliance.Id == this._allianceId
                && this._allianceId.HasValue)
            {
                this.Subscriber.Enable(user.Alliance.Membership.MembersChanged);
            }
        }

        protected override void Refresh(Assets.Core.Model.Gameplay.UserReadGuard user)
        {
            // Pushes the stored position back into the control so the visible choice matches the
            // sort applied below.
            this.DropDown.SetIndex(this.DropDownIndex);

            // A pending search leaves show-me mode, so the filtered full list is shown and the
            // button again reads "show me".
            if (this._serchingUserByName)
            {
                this._serchingUserByName = false;

                this.ResetVloc.Set(!this.ResetVloc);

                this._showMeFlag = true;

                this.ButtonShowMeText.SetLocalizedValue("forms-allianceMembersForm-showMe");
            }

            // Cleared first; on the foreign path the list stays empty until the visit command's
            // callback fills it.
            this.Members.Clear();

            // No alliance, a different id or an unset id all take the foreign path. With an unset
            // id that path returns at once, leaving the list empty.
            if (!user.Alliance.HasAlliance 
                || user.Alliance.Id != this._allianceId
                || !this._allianceId.HasValue)
            {
                this.RefreshForeignAlliance();
            }
            else
            {
                this.RefreshOwnAlliance(user);
            }
        }

        protected override void RefreshOnNormalized(
            Assets.Core.Model.Gameplay.UserReadGuard user)
        {
            // Runs on normalized ticks while the countdown is shown. If the countdown is off, the
            // player has no alliance or no deletion time is set, ticks stop and the previous form
            // is opened.
            if (this.ShowCountdown
                && user.Alliance.HasAlliance
                && user.Alliance.DeletionTime != null)
            {
                // Remaining time is the deletion time minus the current normalized time. For
                // example, a deletion time 90 minutes ahead gives a 90-minute span, which is
                // formatted in full.
                var deletionTime = user.Alliance.DeletionTime.Value - user.Normalization.Time;
                if (deletionTime.TotalMilliseconds > 0)
                {
                    this.Countdown.Set(deletionTime.GetDateTimeString(
                        DateFormatModes.Full, false, false, false, false));
                }
                else
                {
                    // Once the time has passed, the last shown text is left unchanged.
                    return;
                }
            }
            else
            {
                this.Subscriber.DisableOnNormalized();

                AppViewModel.Forms.OpenPrevious();
            }
        }

        public void SetAllianceId(long? allianceId)
        {
            // Only stores the id; nothing is refreshed here, so it must be set before the refresh
            // that should use it.
            this._allianceId = allianceId;
        }

        public void SetIfClanIsYour(bool isYourClan)
        {
            // The drop-down is rebuilt only when Set reports true. The last-access option depends
            // on this flag, and rebuilding also resets the chosen sort to position 0.
            if (this.IsYourAlliance.Set(isYourClan))
            {
                using (var user = Assets.Core.Model.AppModel.ReadUserOrUseCurrent())
                {
                    this.UpgradeDropDown(user);
                }
            }
        }

        private void RefreshOwnAlliance(Assets.Core.Model.Gameplay.UserReadGuard user)
        {
            var message = user.Alliance.Message;
            
            // Counts the messages left today. For example, with a leader limit of 5 and 2 sent
            // today, 3 remain; if the last message was sent on another day, the full 5 are
            // available. Other ranks keep the previous value.
            switch (user.Alliance.CurrentMember.RankId)
            {
                case AllianceMemberRankId.Leader:
                    this._globalMessagesAmount = (message == null
                            || message.MessageSentDate.Date != user.Normalization.Time.Date)
                        ? StaticData.Current.AllianceData.LeaderMessagesDailyLimit
                        : StaticData.Current.AllianceData.LeaderMessagesDailyLimit
                          - message.LeaderDailyMessagesSent;
                    break;

                case AllianceMemberRankId.Deputy:
                    this._globalMessagesAmount = (message == null
                            || message.MessageSentDate.Date != user.Normalization.Time.Date)
                        ? StaticData.Current.AllianceData.DeputyMessagesDailyLimit
                        : StaticData.Current.AllianceData.DeputyMessagesDailyLimit
                          - message.DeputiesDailyMessagesSent;
                    break;
            }

            // Compared before Set, because a change must resubscribe to start or stop the
            // normalized ticks that drive the countdown.
            if (this.ShowCountdown != user.Alliance.DeletionInProgress)
            {
                this.MarkAsDirtyAndResubscribe();
            }
            this.ShowCountdown.Set(user.Alliance.DeletionInProgress);

            if (!this.ShowCountdown)
            {
                this.SetMembers(user, user.Alliance.Membership.Members);
            }
            else
            {
                // During deletion no members are listed, and ClanLeader is pointed at the player.
                this.Members.Clear();
                this.ClanLeader.Set(user.Id);
            }

            // Both buttons are hidden for an alliance that is not the player's, and for a player
            // who is the only member.
            if (!this.IsYourAlliance  || user.Alliance.Membership.Members.Count == 1)
            {
                this.ButtonWriteToAll.Set(false);
                this.ButtonShowMe.Set(false);
                return;
            }

            // The label is the localized text followed by the remaining count in parentheses.
            this.ButtonWriteToAllText.SetFormat("{1} ({0})"
                , _globalMessagesAmount
                , Localizer.Instance.Localize("forms-allianceMembersForm-writeToAlliance"));

            // Only the ranks from GetHeaders can write to all. Every other member gets the show-me
            // button instead, so the two buttons never show together.
            var buttonWriteToAllEnabled = this.IsYourAlliance && MilitaryClanMembersContext.GetHeaders()
                .Contains(user.Alliance.CurrentMember.RankId);
            this.ButtonWriteToAll.Set(buttonWriteToAllEnabled);
            this.ButtonShowMe.Set(!buttonWriteToAllEnabled);
        }

        /// <summary>
        /// Positions 0 to 2 always map to sort values 0 to 2. Value 3 (distance) is added only when
        /// the player has a map position, and value 4 (last access) only for the player's own
        /// alliance. For example, without a map position in one's own alliance, position 3 maps to
        /// value 4.
        /// </summary>
        private void UpgradeDropDown(Assets.Core.Model.Gameplay.UserReadGuard user)
        {
            this._dropDownData = new List<int> { 0, 1, 2 };
            var data = new List<string>
            {
                "forms-allianceMembers-sort-byRank",
                "forms-allianceMembers-sort-byName",
                "forms-allianceMembers-sort-byLevel"
            };

            if (user.MapPos != null)
            {
                data.Add("forms-allianceMembers-sort-byLength");
                this._dropDownData.Add(3);
            }

            if (this.IsYourAlliance)
            {
                data.Add("forms-allianceMembers-sort-byLastAccess");
                this._dropDownData.Add(4);
            }

            this.DropDownIndex = 0;
            this.DropDown.Set((SmartIEnumerable<string>)data, 0, true, true);
        }

        private void RefreshForeignAlliance()
        {
            if (!this._allianceId.HasValue)
            {
                return;
            }

            // The member list is set only in the success callback, and the callback does nothing
            // when the app model is no longer active.
            new AllianceVisitCmd(this._allianceId.Value).IfOk(cmd =>
            {
                if (!AppModel.IsActive)
                {
                    return;
                }

                using(var user = Assets.Core.Model.AppModel.ReadUser())
                {
                    this.SetMembers(user, 
                        cmd.ResultDto.GameData.MembershipData.Members);
                }

            })
                .Execute();

            // Countdown and buttons are cleared whatever the command's result, since none of them
            // applies to a foreign alliance.
            this.ShowCountdown.Set(false);

            this.ButtonWriteToAll.Set(false);
            this.ButtonShowMe.Set(false);
        }

        /// <summary>
        /// The ranks allowed to send alliance-wide messages.
        /// </summary>
        private static IEnumerable<AllianceMemberRankId> GetHeaders()
        {
            return new[] {AllianceMemberRankId.Leader, AllianceMemberRankId.Deputy};
        }

        private void SetMembers(Assets.Core.Model.Gameplay.UserReadGuard user,
            IEnumerable<AllianceMember> members)
        {
            this.Members.Set(user, this.GetMembers(user, members));

            // NoMembers follows the count after filtering, so a search with no matches also sets
            // it.
            this.NoMembers.Set(this.Members.Count == 0);
        }
        
        /// <summary>
        /// Returns null when no alliance id is set; otherwise it wraps each member in a list-item
        /// state and applies the filter and the sort.
        /// </summary>
        public IEnumerable<MilitaryClanMemberListItemContext.State> GetMembers(
            Assets.Core.Model.Gameplay.UserReadGuard user,
            IEnumerable<AllianceMember> members)
        {
            if (this._allianceId == null)
            {
                return null;
            }
            
            List<MilitaryClanMemberListItemContext.State> targetMembers;

            if (string.IsNullOrEmpty(this.FilterString.Value))
            {
                targetMembers = members
                    .Select(m => new MilitaryClanMemberListItemContext.State
                    {
                        Rank = m.RankId,
                        Data = new AllianceMembersListItemContext.Params
                        {
                            Member = m,
                            AllianceId = this._allianceId.Value
                        }
                    })
                    .ToList();
            }
            else
            {
                // The trimmed text is written back to the property. For example, " abc " becomes
                // "abc" and then matches a sector name such as "xAbCy".
                this.FilterString.Set(this.FilterString.Value.Trim());

                targetMembers = members
                    .Select(m => new MilitaryClanMemberListItemContext.State
                    {
                        Rank = m.RankId,
                        Data = new AllianceMembersListItemContext.Params
                        {
                            Member = m,
                            AllianceId = this._allianceId.Value
                        }
                    })
                    .Where(m =>
                    {
                        // Members with no user note are dropped while a filter is active.
                        var note = AppModel.UserNotes[m.Data.Member.UserId];
                        return note != null && note.SectorName.IndexOf(this.FilterString.Value, StringComparison.OrdinalIgnoreCase) >= 0;
                    })
                    .ToList();
            }

            // DropDownIndex is reset when UpgradeDropDown rebuilds the list, so an index outside
            // the mapping means an inconsistent state.
            if (this.DropDownIndex < 0 
                || this.DropDownIndex >= this._dropDownData.Count)
            {
                throw new InvalidOperationException(
                    string.Format("sorting dropdown index {0} doesn't exists", this.DropDownIndex));
            }

            // The drop-down position is turned into a sort type through the mapping built by
            // UpgradeDropDown.
            switch ((AllianceMembersContext.SortingType)this._dropDownData[this.DropDownIndex])
            {
                case AllianceMembersContext.SortingType.Rank:
                    // Ascending by the numeric rank id.
                    targetMembers.Sort((l, r) => 
                        ((int)l.Data.Member.RankId).CompareTo(((int)r.Data.Member.RankId)));
                    break;
                    
                case AllianceMembersContext.SortingType.Name:
                    // Ordinal comparison, so case matters; a pair where either note is missing
                    // counts as equal.
                    targetMembers.Sort((l, r) =>
                    {
                        var lnote = AppModel.UserNotes[l.Data.Member.UserId];
                        var rNote = AppModel.UserNotes[r.Data.Member.UserId];

                        if (lnote == null || rNote == null)
                        {
                            return 0;
                        }

                        return string.CompareOrdinal(lnote.SectorName, rNote.SectorName);
                    });
                    break;

                case AllianceMembersContext.SortingType.Level:
                    targetMembers.Sort((l, r) =>
                    {
                        var lnote = AppModel.UserNotes[l.Data.Member.UserId];
                        var rNote = AppModel.UserNotes[r.Data.Member.UserId];

                        if (lnote == null || rNote == null)
                        {
                            return 0;
                        }

                        // Arguments are reversed, so the highest level comes first.
                        return rNote.Level.CompareTo(lnote.Level);
                    });
                    break;

                case AllianceMembersContext.SortingType.Length:
                    targetMembers.Sort((l, r) =>
                    {
                        var lnote = AppModel.UserNotes[l.Data.Member.UserId];
                        var rNote = AppModel.UserNotes[r.Data.Member.UserId];

                        if (lnote == null || rNote == null)
                        {
                            return 0;
                        }

                        // Members without a position, or inactive on the map (locked or free), go after
                        // every located member and count as equal among themselves.
                        if ((lnote.MapPos == null || lnote.MapStateId > MapStateId.ActiveMoving)
                            && (rNote.MapPos == null || rNote.MapStateId > MapStateId.ActiveMoving))
                        {
                            return 0;
                        }

                        if (lnote.MapPos == null || lnote.MapStateId > MapStateId.ActiveMoving)
                        {
                            return 1;
                        }

                        if (rNote.MapPos == null || rNote.MapStateId > MapStateId.ActiveMoving)
                        {
                            return -1;
                        }

                        // Ascending distance from the player's own position. This option only
                        // exists when the player had a map position when the drop-down was built.
                        var ldistance = lnote.MapPos.GetDistance(user.MapPos);
                        var rDistance = rNote.MapPos.GetDistance(user.MapPos);

                        return ldistance.CompareTo(rDistance);
                    });
                    break;

                case AllianceMembersContext.SortingType.LastAccess:
                    // Oldest visit first; a pair where either date is missing counts as equal.
                    targetMembers.Sort((l, r) =>
                    {
                        if (r.Data.Member.LastVisitDate != null 
                            && l.Data.Member.LastVisitDate != null)
                        {
                            return l.Data.Member.LastVisitDate
                                .Value.CompareTo(r.Data.Member.LastVisitDate.Value);
                        }

                        return 0;
                    });
                    break;

                default:
                    // Reached when the mapped value is not one of the five sort types; the message
                    // shows the position, not the value.
                    throw new InvalidOperationException(
                        string.Format("sorting dropdown type {0} doesn't exists", this.DropDownIndex));
            }

            return targetMembers;
        }

        public void OnSearchClick()
        {
            // The flag is consumed by the next Refresh, which leaves show-me mode before
            // rebuilding the filtered list.
            this._serchingUserByName = true;
            this.MarkAsDirty();
        }

        protected void OnWriteToAll()
        {
            // With no messages left today, an error message box opens instead of the recipients
            // popup.
            if (this._globalMessagesAmount != 0)
            {
                AppViewModel.Popups.Open(PopupType.AllianceMessageRecipientsPopup
                    , new AllianceMessageRecipientsContext.State(this._globalMessagesAmount));
            }
            else
            {
                AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance
                    .Localize("forms-allianceMembersForm-globalMessagesAmountInsufficient"),
                    DialogResult.Ok, true, null, null, null, false, ButtonColor.Red);
            }
        }
        
        /// <summary>
        /// Toggles between the player's own entry and the full list. It reads the player's own
        /// alliance data, and ButtonShowMe is only turned on by RefreshOwnAlliance.
        /// </summary>
        protected void OnShowMe()
        {
            using(var user = AppModel.ReadUser())
            {
             
                if (this._showMeFlag)
                {
                    var args = new AllianceMembersListItemContext.Params
                    {
                        Member = user.Alliance.Membership.GetMember(user.Id),
                        AllianceId = user.Alliance.Id
                    };

                    this.Members.Clear();
                    this.Members.Set(user, new List<MilitaryClanMemberListItemContext.State>()
                    {
                        new MilitaryClanMemberListItemContext.State
                        {
                            Rank = args.Member.RankId,
                            Data =  args
                        }
                    });
                }
                else
                {
                    // Going back to all members goes through SetMembers, so the current filter and
                    // sort apply again.
                    this.SetMembers(user, user.Alliance.Membership.Members);
                }
            }

            this.ResetVloc.Set(!this.ResetVloc);

            // The flag is flipped after the list changes, and the label then names the next
            // action: "show all" after narrowing, "show me" after widening.
            this._showMeFlag = !this._showMeFlag;

            this.ButtonShowMeText.SetLocalizedValue(this._showMeFlag
                ? "forms-allianceMembersForm-showMe"
                : "forms-allianceMissionForm-showAll");
        }

        protected void OnCancelClanDeletion()
        {
            if (!this._allianceId.HasValue)
            {
                return;
            }

            // Sends the cancel command only; any change in deletion state reaches this context
            // through later refreshes.
            new CancelDeleteAllianceCmd(this._allianceId.Value).Execute();
        }
        
        /// <summary>
        /// A position in the drop-down, not a sort type; it is reset to 0 by UpgradeDropDown.
        /// </summary>
        public int DropDownIndex;

        /// <summary>
        /// Alliance-wide messages left today, computed in RefreshOwnAlliance for leaders and
        /// deputies.
        /// </summary>
        private int _globalMessagesAmount;

        /// <summary>
        /// Maps each drop-down position to a SortingType value; its length bounds DropDownIndex.
        /// </summary>
        private List<int> _dropDownData;
        private bool _showMeFlag;
        private bool _serchingUserByName;
        private long? _allianceId;
    }
}
