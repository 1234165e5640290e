/*
 * Builds the alliance member statistics form. Two drop-downs choose a troop group filter and a
 * sort order, and a tab index chooses the troop kind. Any change to these marks the form dirty.
 * Refresh then rebuilds one item for each member that has current troop stats, passing each item
 * the chosen kind, group, member and note. The list is ordered by the Sort comparer, which reads
 * the sort drop-down on every comparison. The troop filter is hidden on the Recon tab, where every
 * item is fixed to the Aerospace group.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Core.Dependencies.Utility;
using Assets.Core.Model;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Controls.DropDown;

namespace Assets.Mobile.ViewModel.Base.Forms.AllianceStatistics
{
    public class AllianceStatisticsContext : FormContext
    {
        /// <summary>
        /// The order of these values matches the labels from GetSortTypes, because Sort casts the
        /// drop-down index straight to this enum. Power is the entry labelled as force.
        /// </summary>
        public enum SortTypes
        {
            Rank,
            Name,
            TroopsCount,
            Power,
            ChangingRise,
        }

        /// <summary>
        /// This field is set only from the tab index, so it holds the default TroopsKindId value
        /// until the tab changes.
        /// </summary>
        protected TroopsKindId TroopsKind;
        public readonly DropDownContext TroopsType  = new DropDownContext();
        public readonly DropDownContext SortType    = new DropDownContext();
        public readonly BoolProperty NoStatistics   = new BoolProperty();
        public readonly BoolProperty ShowTroopsFilter = new BoolProperty();
        public readonly IntProperty  TabIndex       = new IntProperty();
        
        public readonly ContextList<MemberStatisticsItemContext> StatisticsItems = new ContextList<MemberStatisticsItemContext>();

        private TroopsGroupId? TroopsGroup
        {
            get
            {
                TroopsGroupId? result = null;
                // The index follows the label order from GetTroopsTypes. Index 0 is the all-groups
                // entry and gives null, so items sum every group. An index outside 0 to 4 also
                // gives null.
                switch (TroopsType.Index)
                {
                    case 0:
                        result = null;
                        break;
                    case 1:
                        result = TroopsGroupId.Infantry;
                        break;
                    case 2:
                        result = TroopsGroupId.Armoured;
                        break;
                    case 3:
                        result = TroopsGroupId.Artillery;
                        break;
                    case 4:
                        result = TroopsGroupId.Aerospace;
                        break;

                }
                return result;
            }
        }

        #region Unity

        protected override void Initialize(UserReadGuard user)
        {
            TitleText.SetLocalizedValue("forms-embassyForm-statisticsInfoTitle");
            SetFilters();
        }

        /// <summary>
        /// Items are set before the comparer and before the count check, so NoStatistics reflects
        /// the list just built. It is true when no member has current troop stats.
        /// </summary>
        protected override void Refresh(UserReadGuard user)
        {
            StatisticsItems.Set(user, GetItems(user));
            StatisticsItems.SetComparer(Sort);
            ShowTroopsFilter.Set(TroopsKind != TroopsKindId.Recon);
            NoStatistics.Set(StatisticsItems.Count == 0);
        }

        /// <summary>
        /// Each handler added here is removed one for one in OnDisabled, so a disabled form does
        /// not react to tab or drop-down changes.
        /// </summary>
        protected override void OnEnabled()
        {
            TabIndex.OnChange += TabIndexOnOnChange;
            TroopsType.OnItemSelected += MarkAsDirty;
            SortType.OnItemSelected += MarkAsDirty;
        }

        protected override void OnDisabled()
        {
            TabIndex.OnChange -= TabIndexOnOnChange;
            TroopsType.OnItemSelected -= MarkAsDirty;
            SortType.OnItemSelected -= MarkAsDirty;
        }

        #endregion

        #region Handlers

        /// <summary>
        /// The tab index is cast straight to TroopsKindId, so the tab order must follow the enum's
        /// numeric values.
        /// </summary>
        protected void TabIndexOnOnChange()
        {
            TroopsKind = (TroopsKindId)TabIndex.Value;
            MarkAsDirty();
        }
        #endregion

        #region Implementation
        /// <summary>
        /// This is a lazy sequence that skips members without current troop stats. Recon ignores
        /// the group drop-down and always uses Aerospace. Other kinds use the selected group, or
        /// null for all groups.
        /// </summary>
        private IEnumerable<MemberStatisticsItemContext.State> GetItems(UserReadGuard user)
        {
            foreach (var member in user.Alliance.Membership.Members)
            {
                if (member.UserTroopsStats == null)
                    continue;

                var state = new MemberStatisticsItemContext.State
                {
                    GroupId = TroopsKind == TroopsKindId.Recon ? TroopsGroupId.Aerospace : TroopsGroup,
                    KindId = TroopsKind,
                    Member = member,
                    Note = AppModel.UserNotes[member.UserId]
                };

                yield return state;
            }
        }

        /// <summary>
        /// Power, ChangingRise and TroopsCount negate the comparison so that larger values come
        /// first. Rank ascends by numeric rank id. Name and any unlisted index fall through to
        /// SortByName. Power compares the rounded CurrentValue, not the raw sum.
        /// </summary>
        private int Sort(MemberStatisticsItemContext a, MemberStatisticsItemContext b)
        {
            switch ((SortTypes)SortType.Index)
            {
                case SortTypes.Power:
                    return -a.CurrentValue.Value.CompareTo(b.CurrentValue.Value);
                
                case SortTypes.Rank:
                    return a.RankId.CompareTo(b.RankId);

                case SortTypes.ChangingRise:
                    return -a.Changes.CompareTo(b.Changes);
                 
                case SortTypes.TroopsCount:
                    return -a.Troopers.Value.CompareTo(b.Troopers.Value);

                default:
                    return SortByName(a, b);
            }
        }

        /// <summary>
        /// Orders members by the note's sector name using ordinal comparison, so case and culture
        /// are not folded. If either member has no note, the pair counts as equal.
        /// </summary>
        private static int SortByName(MemberStatisticsItemContext a, MemberStatisticsItemContext b)
        {
            var na = AppModel.UserNotes[a.User.UserId];
            var nb = AppModel.UserNotes[b.User.UserId];
            if (na == null || nb == null)
                return 0;
            return string.Compare(na.SectorName, nb.SectorName, StringComparison.Ordinal);
        }

        /// <summary>
        /// Both drop-downs start at index 0, which is the all-groups filter and the rank sort.
        /// </summary>
        protected virtual void SetFilters()
        {
            TroopsType.Set(GetTroopsTypes(), 0);
            SortType.Set(GetSortTypes(), 0);
        }

        /// <summary>
        /// A subclass may override these labels, but the TroopsGroup switch expects this five-entry
        /// order.
        /// </summary>
        protected virtual SmartIEnumerable<string> GetTroopsTypes()
        {
            return new[]
                {
                    "forms-troopsInfo-filterAll",
                    "forms-common-troopsGroupIdInfantry",
                    "forms-common-troopsOrderIdArmoured",
                    "forms-common-troopsOrderIdArtillery",
                    "forms-common-troopsOrderIdAerospace"
                };
        }

        protected virtual SmartIEnumerable<string> GetSortTypes()
        {
            return new[]
                {
                    "forms-allianceStatistics-sortRank",
                    "forms-allianceStatistics-sortName",
                    "forms-allianceStatistics-sortTroops",
                    "forms-allianceStatistics-sortForce",
                    "forms-allianceStatistics-sortRise",
                };
        }

        #endregion

        
    }
}
