using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Core.Model;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Alliances.Commands;
using Assets.Core.Model.Gameplay.Alliances.Data;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Misc;
using Assets.Core.ViewModel.Common.Navigation;
using Assets.Mobile.ViewModel.Base.Controls.DropDown;
using Assets.Mobile.ViewModel.Base.Popups;

namespace Assets.Mobile.ViewModel.Base.Forms.Embassy.Members
{
    /// <summary>
    /// Member list of the user's own alliance, or of another alliance fetched by id, sorted by the
    /// dropdown's SortingType and filtered by name. Leaders and deputies of the shown alliance can
    /// write to all members and open the candidates.
    /// </summary>
    public class AllianceMembersContext : FormContext<AllianceMembersContext.State>
    {
        /// <summary>
        /// The values are the dropdown's item indices.
        /// </summary>
        public enum SortingType
        {
            Rank,
            Name,
            Level,
            Length,
            LastAccess
        }

        public class State
        {
            public long AllianceId;
        }

        public readonly ContextList<AllianceMembersListItemContext> Members = new ContextList<AllianceMembersListItemContext>();
        public readonly DropDownContext DropDown = new DropDownContext();
        public readonly StringProperty FilterString = new StringProperty();
        public readonly StringProperty ButtonWriteToAllText = new StringProperty();
        public readonly BoolProperty IsYourAlliance = new BoolProperty();
        public readonly BoolProperty IsAllianceHead = new BoolProperty();
        public readonly BoolProperty NoMembers = new BoolProperty();

        /// <summary>
        /// Members of another alliance, from its visit; null until it has answered.
        /// </summary>
        private List<AllianceMember> _foreignMembers;
        private int _globalMessagesAmount;

        protected override void OnEnabled()
        {
            _foreignMembers = null;
            FilterString.Set(string.Empty);
            DropDown.OnItemSelected += MarkAsDirty;
        }

        protected override void OnDisabled()
        {
            DropDown.OnItemSelected -= MarkAsDirty;
        }

        protected override void Initialize(UserReadGuard user)
        {
            CheckEmptyState();
            TitleText.SetLocalizedValue("forms-allianceMembers-headerTitle");
            IsYourAlliance.Set(user.Alliance.HasAlliance && user.Alliance.Id == CurrentState.AllianceId);

            // Distance needs the user's own position and the last visit is known for own members only.
            var sortings = new SortedDictionary<int, string>
            {
                { (int) SortingType.Rank, "forms-allianceMembers-sort-byRank" },
                { (int) SortingType.Name, "forms-allianceMembers-sort-byName" },
                { (int) SortingType.Level, "forms-allianceMembers-sort-byLevel" }
            };
            if (user.MapPos != null)
                sortings.Add((int) SortingType.Length, "forms-allianceMembers-sort-byLength");
            if (IsYourAlliance)
                sortings.Add((int) SortingType.LastAccess, "forms-allianceMembers-sort-byLastAccess");
            DropDown.Set(sortings);

            if (!IsYourAlliance)
                VisitAlliance();
        }

        protected override void Subscribe(UserReadGuard user)
        {
            Subscriber.Enable(user.Alliance.OnChanged);
            if (IsYourAlliance)
                Subscriber.Enable(user.Alliance.Membership.MembersChanged);
        }

        protected override void Refresh(UserReadGuard user)
        {
            // Leaving the alliance while its list is open turns it into a foreign one.
            if (IsYourAlliance && !(user.Alliance.HasAlliance && user.Alliance.Id == CurrentState.AllianceId))
            {
                IsYourAlliance.Set(false);
                MarkAsDirtyAndResubscribe();
                VisitAlliance();
                return;
            }

            IEnumerable<AllianceMember> members = IsYourAlliance ? (IEnumerable<AllianceMember>) user.Alliance.Membership.Members : _foreignMembers;
            Members.Set(user, GetMembers(user, members ?? Enumerable.Empty<AllianceMember>()));
            NoMembers.Set(Members.Count == 0);

            var rank = IsYourAlliance ? user.Alliance.UserRankId : null;
            IsAllianceHead.Set(rank == AllianceMemberRankId.Leader || rank == AllianceMemberRankId.Deputy);
            if (!IsAllianceHead)
                return;

            // The daily allowance starts again when nothing was sent on the normalized current day.
            var message = user.Alliance.Message;
            var sentToday = message != null && message.MessageSentDate.Date == user.Normalization.Time.Date;
            _globalMessagesAmount = rank == AllianceMemberRankId.Leader
                ? StaticData.Current.AllianceData.LeaderMessagesDailyLimit - (sentToday ? message.LeaderDailyMessagesSent : 0)
                : StaticData.Current.AllianceData.DeputyMessagesDailyLimit - (sentToday ? message.DeputiesDailyMessagesSent : 0);
            ButtonWriteToAllText.SetFormat("{1} ({0})", _globalMessagesAmount, Localizer.Instance.Localize("forms-allianceMembersForm-writeToAlliance"));
        }

        private IEnumerable<AllianceMembersListItemContext.Params> GetMembers(UserReadGuard user, IEnumerable<AllianceMember> members)
        {
            // The filter is a case-insensitive part of the sector name; members without a note
            // drop out while it is set.
            var filter = (FilterString.Value ?? string.Empty).Trim();
            var filteredMembers = members
                .Where(m => filter.Length == 0 || (AppModel.UserNotes[m.UserId] != null && AppModel.UserNotes[m.UserId].SectorName.IndexOf(filter, StringComparison.OrdinalIgnoreCase) >= 0))
                .ToList();
            filteredMembers.Sort(GetComparison(user, (SortingType) DropDown.Index));

            return filteredMembers.Select(m => new AllianceMembersListItemContext.Params { Member = m, AllianceId = CurrentState.AllianceId });
        }

        /// <summary>
        /// Members whose note is missing compare as equal on the note's fields.
        /// </summary>
        private static Comparison<AllianceMember> GetComparison(UserReadGuard user, SortingType sorting)
        {
            switch (sorting)
            {
                case SortingType.Name:
                    return (l, r) => CompareNotes(l, r, (ln, rn) => string.CompareOrdinal(ln.SectorName, rn.SectorName));
                case SortingType.Level:
                    // Highest level first.
                    return (l, r) => CompareNotes(l, r, (ln, rn) => rn.Level.CompareTo(ln.Level));
                case SortingType.Length:
                    // Nearest first; members without a position go last.
                    return (l, r) => CompareNotes(l, r, (ln, rn) =>
                    {
                        if (ln.MapPos == null || rn.MapPos == null)
                            return (ln.MapPos == null).CompareTo(rn.MapPos == null);
                        return ln.MapPos.GetDistance(user.MapPos).CompareTo(rn.MapPos.GetDistance(user.MapPos));
                    });
                case SortingType.LastAccess:
                    // Oldest visit first.
                    return (l, r) => l.LastVisitDate != null && r.LastVisitDate != null ? l.LastVisitDate.Value.CompareTo(r.LastVisitDate.Value) : 0;
                default:
                    return (l, r) => ((int) l.RankId).CompareTo((int) r.RankId);
            }
        }

        private static int CompareNotes(AllianceMember l, AllianceMember r, Comparison<Core.Model.Gameplay.Users.Notes.UserNote> comparison)
        {
            var lNote = AppModel.UserNotes[l.UserId];
            var rNote = AppModel.UserNotes[r.UserId];
            return lNote == null || rNote == null ? 0 : comparison(lNote, rNote);
        }

        private void VisitAlliance()
        {
            new AllianceVisitCmd(CurrentState.AllianceId).IfOk(cmd =>
            {
                _foreignMembers = cmd.ResultDto.GameData.MembershipData.Members;
                MarkAsDirty();
            }).Execute();
        }

        public void OnSearchClick()
        {
            MarkAsDirty();
        }

        public void OnWriteToAll()
        {
            // With nothing left for today an error box is shown instead of the recipients popup.
            if (_globalMessagesAmount > 0)
                AppViewModel.Popups.Open(PopupType.AllianceMessageRecipientsPopup, new AllianceMessageRecipientsContext.State(_globalMessagesAmount));
            else
                AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("forms-allianceMembersForm-globalMessagesAmountInsufficient"),
                    DialogResult.Ok, true, null, null, null, false, ButtonColor.Red);
        }

        public void OnCandidatesClick()
        {
            AppViewModel.Forms.Open(FormType.AllianceCandidatesForm, new AllianceCandidatesContext.State());
        }
    }
}
