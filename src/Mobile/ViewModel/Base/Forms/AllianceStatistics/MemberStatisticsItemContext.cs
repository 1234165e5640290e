/*
 * Fills one member row of the alliance statistics list from a State that holds the member, their
 * note, the troop kind and an optional troop group. Set picks the current and last-week power
 * dictionaries for the kind. It sums power and troop count over the chosen group or over all
 * groups, and derives the weekly change against last week. For the defensive kind it also computes
 * the member's tower and alliance city defence. RankId and Changes are exposed so the list's
 * comparer can sort rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Core.Model.Common.Collections;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Alliances.Data;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Core.Model.Gameplay.Users.Notes;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Controls;

namespace Assets.Mobile.ViewModel.Base.Forms.AllianceStatistics
{
    public class MemberStatisticsItemContext : SimpleContext, ISettableContext2<MemberStatisticsItemContext.State>
    {
        /// <summary>
        /// These integer values are pushed to ChangesIndicatorIcon, where Rise is 0 and Fall is 1.
        /// </summary>
        private enum ChangesIndication
        {
            Rise,
            Fall,
        }

        public readonly StringProperty        RankIcon                  = new StringProperty();
        public readonly UserNoteContext       User                      = new UserNoteContext();
        public readonly Property<long>        Troopers                  = new Property<long>();
        public readonly IntProperty           TroopsKind                = new IntProperty();
        public readonly DoubleProperty        CurrentValue              = new DoubleProperty();
        public readonly DoubleProperty        ChangesValue              = new DoubleProperty();
        public readonly DoubleProperty        TowerDefence              = new DoubleProperty();
        public readonly DoubleProperty        AllianceCityDefence       = new DoubleProperty();
        public readonly IntProperty           ChangesIndicatorIcon      = new IntProperty();

        public double Changes { get; private set; }
        public int    RankId  { get; private set; }

        public void Set(UserReadGuard user, State state)
        {
            // The rank id is used directly as the index into RankSprites, so each rank needs a
            // sprite at that position.
            RankId = (int) state.Member.RankId;
            RankIcon.Set(AllianceRankIconHelper.RankSprites[RankId]);
            User.Set(state.Note);
            TroopsKind.Set((int) state.KindId);

            var power = 0d;
            // A value of -1 marks missing last-week stats. Changes is then forced to 0 instead of
            // equalling the whole current power.
            var oldPower = -1d;
            var count = 0l;
            AllianceUserTroopsStats current = state.Member.UserTroopsStats;
            AllianceUserTroopsStats lastWeek = state.Member.UserTroopsStatsLastWeek;
            Dictionary<int, TroopsStats>[] powersByGroup = null;
            switch (state.KindId)
            {
                case TroopsKindId.Attacking:
                    powersByGroup = new[] { current.AttackPowerByGroup };
                    if (lastWeek != null)
                        oldPower = GetTroopPower(lastWeek.AttackPowerByGroup, state.GroupId);
                    break;
                case TroopsKindId.Defensive:
                    powersByGroup = new[] { current.DefensivePowerByGroup };
                    if (lastWeek != null)
                        oldPower = GetTroopPower(lastWeek.DefensivePowerByGroup, state.GroupId);

                    // Tower and city defence are only updated for the defensive kind. For other
                    // kinds these properties keep whatever values they held before.
                    TowerDefence.Set(Math.Round(GetTowerDefence(user, state)));
                    AllianceCityDefence.Set(Math.Round(GetCityDefence(user, state)));
                    break;
                case TroopsKindId.Recon:
                    // Recon power adds current intelligence power and current attacking
                    // intelligence power. GetTroopsInfo skips an entry that is null or empty.
                    powersByGroup = new[]
                        {
                            current.IntelligencePowerByGroup,
                            current.AttackingIntelligencePowerByGroup
                        };
                    // The last-week comparison for Recon uses only intelligence power, while the
                    // current value also includes attacking intelligence power.
                    if (lastWeek != null)
                        oldPower = GetTroopPower(lastWeek.IntelligencePowerByGroup, state.GroupId);
                    break;
            }
            GetTroopsInfo(state, out power, out count, powersByGroup);

            Troopers.Set(count);
            // Example: a power of 1200 against 1000 last week gives Changes 200 and the Rise icon.
            // A power of 800 gives -200, the Fall icon and a ChangesValue of 200. A change of
            // exactly 0 also shows Fall.
            Changes = oldPower < 0 ? 0 : power - oldPower;
            ChangesIndicatorIcon.Set(Changes > 0 ? (int) ChangesIndication.Rise : (int) ChangesIndication.Fall);
            CurrentValue.Set(Math.Round(power));
            ChangesValue.Set(Math.Round(Math.Abs(Changes)));
        }

        /// <summary>
        /// Starts both totals at zero and adds each non-empty dictionary, so a null array or a null
        /// state yields zero power and zero count.
        /// </summary>
        private void GetTroopsInfo(State state, out double power, out long count, params Dictionary<int, TroopsStats>[] powersByGroup)
        {
            power = 0;
            count = 0;

            if (powersByGroup == null || state == null)
                return;

            foreach (var group in powersByGroup)
            {
                if (group.IsNullOrEmpty())
                    continue;
                power += GetTroopPower(group, state.GroupId);
                count += GetTroopCount(group, state.GroupId);
            }
        }

        /// <summary>
        /// Each tower entry maps user ids to stats. Only towers that hold this member contribute,
        /// and their defensive power for the chosen group is summed. If no tower holds the member,
        /// the result is 0.
        /// </summary>
        private double GetTowerDefence(UserReadGuard user, State state)
        {
            var towers = user.Alliance.Towers.TowerUserTroopsStats;
            var userId = state.Member.UserId;
            var userStates = new List<AllianceUserTroopsStats>();
            foreach (var item in towers.Where(i => i.Value.ContainsKey(userId)))
            {
                AllianceUserTroopsStats towerStats;
                if (!item.Value.TryGetValue(userId, out towerStats))
                    continue;

                userStates.Add(towerStats);
                
            }
            return userStates.Sum(tower => GetTroopPower(tower.DefensivePowerByGroup, state.GroupId));
        }

        /// <summary>
        /// Returns 0 when the member has no stats in the alliance city.
        /// </summary>
        private double GetCityDefence(UserReadGuard user, State state)
        {
            AllianceUserTroopsStats cityStates;
            if (!user.Alliance.City.UserTroopsStats.TryGetValue(state.Member.UserId, out cityStates))
                return 0;
            return GetTroopPower(cityStates.DefensivePowerByGroup, state.GroupId);
        }

        /// <summary>
        /// With a group, this reads that group's entry by its integer id, so the dictionary must
        /// hold that key. Without a group, it adds the power of every entry, and an empty
        /// dictionary gives 0.
        /// </summary>
        private double GetTroopPower(IDictionary<int, TroopsStats> troppStatses, TroopsGroupId? troopsGroupId)
        {
            if (troopsGroupId.HasValue)
                return troppStatses[(int)troopsGroupId.Value].Power;
            double power = 0;
            foreach (var state in troppStatses)
            {
                power += state.Value.Power;
            }
            return power;
        }

        /// <summary>
        /// Applies the same group selection as GetTroopPower, but to troop counts.
        /// </summary>
        private static long GetTroopCount(IDictionary<int, TroopsStats> troppStatses,TroopsGroupId? troopsGroupId)
        {
            return troopsGroupId == null
                       ? troppStatses.Sum(t => t.Value.Count)
                       : troppStatses[(int)troopsGroupId.Value].Count;
        }

        #region Nested Classes

        /// <summary>
        /// AllianceStatisticsContext builds one of these for each member. A null GroupId means all
        /// groups.
        /// </summary>
        public class State
        {
            public UserNote           Note;
            public TroopsKindId       KindId;
            public TroopsGroupId?     GroupId;
            public AllianceMember     Member;
        }

        #endregion
    }
}
