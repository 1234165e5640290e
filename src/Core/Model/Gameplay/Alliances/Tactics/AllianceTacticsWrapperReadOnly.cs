/*
 * Works out an alliance's tactics state for the client. This covers which timed effect bonuses and
 * active effects apply to the user's own alliance or to alliances known through AppModel notes,
 * and what those effects add up to as combat, speed and resource bonuses. It also decides whether
 * the user may apply another effect, and computes tournament flag points, flag counts and attack
 * cooloffs for alliance cities. Own-alliance data comes from the game data stored by Initialize
 * and dropped by Clear, and most queries return null or zero while TacticsData is null. Time
 * filtering compares against AppModel.ServerTime.UtcNow, and the tournament answers depend on
 * GetTournamentQuestState finding a tournament quest that weights alliance city flags.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Core.Model.Common;
using Assets.Core.Model.Common.Collections;
using Assets.Core.Model.Common.Errors;
using Assets.Core.Model.Common.Events;
using Assets.Core.Model.Gameplay.Alliances.Data;
using Assets.Core.Model.Gameplay.Alliances.Notes;
using Assets.Core.Model.Gameplay.Alliances.Tactics.Normalization;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Core.Model.Gameplay.Locations.Notes;
using Assets.Core.Model.Gameplay.Quests.Completions;
using Assets.Core.Model.Gameplay.Quests.Data;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Gameplay.Users;

namespace Assets.Core.Model.Gameplay.Alliances.Tactics
{
    /// <summary>
    /// NormalizeHistory dereferences HistoryDeltas and EffectiveBonusesHistory, and this class
    /// never assigns either one, so both must be set before it is called.
    /// </summary>
    public abstract class AllianceTacticsWrapperReadOnly : BaseAllianceWrapper
    {
        /// <summary>
        /// Set by Initialize and set back to null by Clear; only read through TacticsData.
        /// </summary>
        private AllianceGameData _gameData;
        protected readonly UserAllianceData UserAllianceData;
        protected readonly AllianceWrapperReadOnly Alliance;
        protected readonly UserWrapper User;

        public readonly UserEvent OnChanged = new UserEvent("AllianceTacticsWrapper.OnChanged");

        protected AllianceTacticsWrapperReadOnly(User user, UserWrapper userWrapper, AllianceWrapperReadOnly allianceWrapper)
        {
            // The per-user alliance data backs both processed-date properties below.
            UserAllianceData = user.GameData.AllianceData.MustBeUpdatable();
            Alliance = allianceWrapper;
            User = userWrapper;
        }

        private AllianceTacticsData TacticsData
        {
            // Null whenever the wrapper has no alliance, so the TacticsData == null checks
            // throughout double as the "not in an alliance" case.
            get { return !Alliance.HasAlliance ? null : _gameData.TacticsData; }
        }

        /// <summary>
        /// Pending changes not yet folded into EffectiveBonusesHistory; NormalizeHistory consumes
        /// them once their time has come.
        /// </summary>
        protected List<HistoryDelta> HistoryDeltas { get; set; }

        /// <summary>
        /// Lower time bound used by GetResourcesProductionBonus when picking a history item.
        /// </summary>
        protected DateTime? LastAllianceHistoryProcessedDate
        {
            get { return UserAllianceData.LastAllianceHistoryProcessedDate; }
        }

        protected AllianceEffectsStaticData.AllianceTacticsStaticData StaticTacticsData
        {
            get { return StaticData.Current.AllianceData.TacticsData; }
        }

        public List<HistoryItem> EffectiveBonusesHistory { get; protected set; }

        public DateTime? LastHistoryProcessedDate
        {
            get { return UserAllianceData.LastHistoryProcessedDate; }
        }

        public TacticsEffectsBonuses EffectsBonus
        {
            get
            {
                // The own alliance's current bonus entry: the unexpired one that expires last, as
                // chosen by GetAvailableBonus.
                return TacticsData == null ? null : GetAvailableBonus(TacticsData.EffectsBonuses);
            }
        }

        /// <summary>
        /// Stores the alliance's game data so TacticsData can read it, then enqueues OnChanged.
        /// </summary>
        protected override void Initialize(Alliance alliance)
        {
            base.Initialize(alliance);
            _gameData = alliance.GameData.MustBeUpdatable();
            OnChanged.Enqueue();
        }

        protected override void Clear()
        {
            base.Clear();
            _gameData = null;
        }

        /// <summary>
        /// Appends one history item per due delta, in time order, each built from the item before
        /// it, then drops the applied deltas. For example, with deltas at 10:00, 12:00 and 14:00
        /// and time 13:00, two items are appended and the 14:00 delta stays pending.
        /// </summary>
        public void NormalizeHistory(DateTime time)
        {
            var lastHistoryItem = EffectiveBonusesHistory.LastOrDefault();
            // History only grows forward: a time earlier than the newest item throws instead of
            // inserting out of order.
            if (lastHistoryItem != null && time < lastHistoryItem.Time)
            {
                throw new ClientLogicException("Cannot normalize in past");
            }

            if (HistoryDeltas.Count == 0)
            {
                return;
            }

            // Nothing is due yet when even the earliest delta is later than time.
            var minimalDeltaTime = HistoryDeltas.Min(d => d.Time);
            if (time < minimalDeltaTime)
            {
                return;
            }

            // Sorting is required because each new item is derived from the last appended one, and
            // the loop's break assumes later deltas follow.
            HistoryDeltas.Sort((i1, i2) => i1.Time.CompareTo(i2.Time));

            List<HistoryDelta> deltasToRemove = null;
            foreach (var delta in HistoryDeltas)
            {
                if (time < delta.Time)
                {
                    break;
                }

                // For the first delta on an empty history this is null, and GetAppliedItem
                // receives null.
                var previousItem = EffectiveBonusesHistory.LastOrDefault();
                var newHistoryItem = delta.GetAppliedItem(previousItem);
                EffectiveBonusesHistory.Add(newHistoryItem);

                // Applied deltas are collected and removed after the loop, because removing from
                // HistoryDeltas inside its own foreach would throw.
                if (deltasToRemove == null)
                {
                    deltasToRemove = new List<HistoryDelta>();
                }
                deltasToRemove.Add(delta);
            }

            if (deltasToRemove != null)
            {
                foreach (var delta in deltasToRemove)
                {
                    HistoryDeltas.Remove(delta);
                }
            }
        }

        /// <summary>
        /// The user's own alliance answers from its own tactics data; any other alliance answers
        /// from its note's bonus list, and an unknown id gives null.
        /// </summary>
        public TacticsEffectsBonuses GetEffectsBonus(long allianceId)
        {
            if (User.Alliance.UserAllianceId == allianceId && User.Alliance.UserAllianceId.HasValue)
            {
                return EffectsBonus;
            }

            var note = AppModel.AllianceNotes[allianceId];
            return note != null ? GetAvailableBonus(note.ActiveTacticsBunuses) : null;
        }

        /// <summary>
        /// Resolves by Id, so for the user's own alliance the note's own bonus list is not
        /// consulted.
        /// </summary>
        public TacticsEffectsBonuses GetEffectsBonus(AllianceNote note)
        {
            return note != null ? GetEffectsBonus(note.Id) : null;
        }

        /// <summary>
        /// For the own alliance, a null result also means no tactics tournament prototype id is
        /// recorded; other alliances get their note's effects filtered to those active now.
        /// </summary>
        public List<AllianceTacticsEffect> GetActiveEffects(long allianceId)
        {
            if (User.Alliance.UserAllianceId == allianceId && User.Alliance.UserAllianceId.HasValue)
            {
                var tournamentId = GetTacticsTournamentPrototypeId();
                return TacticsData == null || !tournamentId.HasValue ? null : GetNormalizedEffects(TacticsData.ActiveEffects);
            }

            var note = AppModel.AllianceNotes[allianceId];
            return note != null ? GetNormalizedEffects(note.ActiveTacticsEffects) : null;
        }

        public List<AllianceTacticsEffect> GetActiveEffects(AllianceNote note)
        {
            return note == null ? null : GetActiveEffects(note.Id);
        }

        /// <summary>
        /// Needs the AllianceCity permission for the user's rank; a missing rank is checked as the
        /// default value 0.
        /// </summary>
        public bool HasTacticsPermissions()
        {
            if (!Alliance.HasAlliance)
            {
                return false;
            }

            return Alliance.Permissions.HasPermission(Alliance.UserRankId.GetValueOrDefault(),
                AlliancePermissionType.AllianceCity);
        }

        /// <summary>
        /// Checks, in order, the basic preconditions, a target bonus entry with the same tournament
        /// prototype and league as the user's current bonus, the per-target cap on active effects,
        /// and finally that the user still has an effect of the right kind left to apply.
        /// </summary>
        public bool CanApplyEffects(AllianceNote allianceToApply)
        {
            if (allianceToApply == null || TacticsData == null || allianceToApply.ActiveTacticsBunuses.IsNullOrEmpty() ||
                TacticsData.EffectsBonuses.IsNullOrEmpty() || !HasTacticsPermissions() || User.Alliance.UserIsTrial)
            {
                return false;
            }

            var effectBonus = EffectsBonus;
            if (effectBonus == null)
            {
                return false;
            }

            // The target must hold a bonus entry for the same tournament prototype and league as
            // the user's current one, or nothing can be applied to it.
            var effectBonusTarget = allianceToApply.ActiveTacticsBunuses.Find(
                x => x.TournamentPrototypeId == effectBonus.TournamentPrototypeId && x.League == effectBonus.League);

            if (effectBonusTarget == null)
            {
                return false;
            }

            var isDebuff = Alliance.UserAllianceId == allianceToApply.Id && Alliance.UserAllianceId != null;

            // When the target is the user's own alliance, the cap is AllianceBuffsTotal and only
            // Buff effects count against it. For any other alliance, the cap is
            // AllianceDebuffsTotal and only Debuff effects count.
            var maxEffectsNumber = !isDebuff ? StaticTacticsData.AllianceDebuffsTotal : StaticTacticsData.AllianceBuffsTotal;

            var curEffectsNumber = GetActiveEffectsCount(allianceToApply.ActiveTacticsEffects,
                isDebuff
                    ? AllianceEffectsStaticData.AllianceEffectApplyingType.Buff
                    : AllianceEffectsStaticData.AllianceEffectApplyingType.Debuff);

            // Already at or over the cap for this target.
            if (curEffectsNumber >= maxEffectsNumber)
            {
                return false;
            }

            // Applying to another alliance needs DebuffsCount above zero; applying to the own
            // alliance needs BuffsCount above zero.
            var isCanApplyBuff = (!isDebuff ? effectBonus.DebuffsCount : effectBonus.BuffsCount) > 0;
            // Only applies to other alliances: their MaxDebuffsNumber, when present, must still be
            // positive.
            var isCanApplyDebuff = isDebuff ||
                !effectBonusTarget.MaxDebuffsNumber.HasValue
                || effectBonusTarget.MaxDebuffsNumber.Value > 0;

            return isCanApplyBuff && isCanApplyDebuff;
        }

        /// <summary>
        /// Reads the first bonus entry matching the last recorded tactics prototype id and returns
        /// its buff or debuff count; any missing piece gives 0.
        /// </summary>
        public int GetEffectsCount(bool isPositiveEffects)
        {
            if (TacticsData == null || TacticsData.EffectsBonuses.IsNullOrEmpty())
            {
                return 0;
            }

            var tournamentPrototypeId = GetTacticsTournamentPrototypeId();
            if (tournamentPrototypeId == null)
            {
                return 0;
            }
            var effectsBonus = TacticsData.EffectsBonuses.Find(b => b.TournamentPrototypeId == tournamentPrototypeId && tournamentPrototypeId.HasValue);
            if (effectsBonus == null)
            {
                return 0;
            }

            return isPositiveEffects ? effectsBonus.BuffsCount : effectsBonus.DebuffsCount;
        }

        /// <summary>
        /// Counts the effects per type id, then sums the counts of the types whose static applying
        /// type matches. For example, type ids 5, 5 and 7, with 5 a Buff and 7 a Debuff, give 2 for
        /// Buff; null items and types unknown to the static data are skipped.
        /// </summary>
        public int GetActiveEffectsCount(ICollection<AllianceTacticsEffect> effects,
            AllianceEffectsStaticData.AllianceEffectApplyingType applyingType)
        {
            if (effects == null || effects.Count == 0)
            {
                return 0;
            }

            var countByEffectType = new Dictionary<long, int>();
            foreach (var item in effects)
            {
                if (item == null)
                {
                    continue;
                }

                int curCount;
                countByEffectType.TryGetValue(item.TypeId, out curCount);
                countByEffectType[item.TypeId] = curCount + 1;
            }

            var curEffectsNumber = 0;
            foreach (var countByEffectTypeItem in countByEffectType)
            {
                var effectType = StaticData.Current.AllianceData.TacticsData.GetEffectType(countByEffectTypeItem.Key);
                if (effectType == null)
                {
                    continue;
                }

                if (effectType.ApplyingType == applyingType)
                {
                    curEffectsNumber += countByEffectTypeItem.Value;
                }
            }
            return curEffectsNumber;
        }

        /// <summary>
        /// Both bounds are strict, so an effect is excluded at exactly its FromTime or its ToTime;
        /// a null input stays null.
        /// </summary>
        private static List<AllianceTacticsEffect> GetNormalizedEffects(IEnumerable<AllianceTacticsEffect> activeTacticsEffects)
        {
            var now = AppModel.ServerTime.UtcNow;
            return activeTacticsEffects == null
                    ? null
                    : activeTacticsEffects.Where(e => e.FromTime < now && e.ToTime > now).ToList();
        }

        private static TacticsEffectsBonuses GetAvailableBonus(List<TacticsEffectsBonuses> bonuses)
        {
            if (EnumerableUtility.IsNullOrEmpty(bonuses))
            {
                return null;
            }
            // Ordering by expiration descending and taking the first unexpired entry picks the
            // latest-expiring live bonus. For example, expirations of yesterday, +1 day and +3
            // days yield the +3 days entry.
            var curBonus = bonuses.OrderByDescending(x => x.ExpirationDate).FirstOrDefault(x => x.ExpirationDate > AppModel.ServerTime.UtcNow);
            return curBonus;
        }

        #region strategy effects

        /// <summary>
        /// Movement speed applies to any troop type that passes IsAvailable, regardless of group.
        /// </summary>
        public int GetMoveSpeedBonus(SceneObjectType troopsType)
        {
            if (!IsAvailable(troopsType))
            {
                return 0;
            }
            return GetActiveBonusesValueByType(AllianceEffectsStaticData.AllianceEffectBonusType.MovementSpeed);
        }

        /// <summary>
        /// Only the Aerospace and Artillery groups get an attack bonus here; every other group,
        /// including Aerospace2 and Artillery2, returns 0.
        /// </summary>
        public int GetAttackBonus(SceneObjectType troopsType)
        {
            if (!IsAvailable(troopsType))
            {
                return 0;
            }
            if (troopsType.TroopsInfo.GroupId == TroopsGroupId.Aerospace)
            {
                return GetActiveBonusesValueByType(AllianceEffectsStaticData.AllianceEffectBonusType.AirAttack);
            }
            if (troopsType.TroopsInfo.GroupId == TroopsGroupId.Artillery)
            {
                return GetActiveBonusesValueByType(AllianceEffectsStaticData.AllianceEffectBonusType.ArtileryAttack);
            }
            return 0;
        }

        /// <summary>
        /// Same group mapping as GetAttackBonus, but with the defence bonus types.
        /// </summary>
        public int GetDefenceBonus(SceneObjectType troopsType)
        {
            if (!IsAvailable(troopsType))
            {
                return 0;
            }

            if (troopsType.TroopsInfo.GroupId == TroopsGroupId.Aerospace)
            {
                return GetActiveBonusesValueByType(AllianceEffectsStaticData.AllianceEffectBonusType.AirDefence);
            }
            if (troopsType.TroopsInfo.GroupId == TroopsGroupId.Artillery)
            {
                return GetActiveBonusesValueByType(AllianceEffectsStaticData.AllianceEffectBonusType.ArtileryDefence);
            }
            return 0;
        }

        /// <summary>
        /// The four single-purpose getters below return 0 unless the troop belongs to exactly the
        /// named group.
        /// </summary>
        public int GetAirAttackBonus(SceneObjectType troopsType)
        {
            if (!IsAvailable(troopsType))
            {
                return 0;
            }

            if (troopsType.TroopsInfo.GroupId != TroopsGroupId.Aerospace)
            {
                return 0;
            }

            return GetActiveBonusesValueByType(AllianceEffectsStaticData.AllianceEffectBonusType.AirAttack);
        }

        public int GetAirDefenceBonus(SceneObjectType troopsType)
        {
            if (!IsAvailable(troopsType))
            {
                return 0;
            }

            if (troopsType.TroopsInfo.GroupId != TroopsGroupId.Aerospace)
            {
                return 0;
            }

            return GetActiveBonusesValueByType(AllianceEffectsStaticData.AllianceEffectBonusType.AirDefence);
        }

        public int GetArtileryAttackBonus(SceneObjectType troopsType)
        {
            if (!IsAvailable(troopsType))
            {
                return 0;
            }

            if (troopsType.TroopsInfo.GroupId != TroopsGroupId.Artillery)
            {
                return 0;
            }

            return GetActiveBonusesValueByType(AllianceEffectsStaticData.AllianceEffectBonusType.ArtileryAttack);
        }

        public int GetArtileryDefenceBonus(SceneObjectType troopsType)
        {
            if (!IsAvailable(troopsType))
            {
                return 0;
            }

            if (troopsType.TroopsInfo.GroupId != TroopsGroupId.Artillery)
            {
                return 0;
            }

            return GetActiveBonusesValueByType(AllianceEffectsStaticData.AllianceEffectBonusType.ArtileryDefence);
        }

        /// <summary>
        /// Works for any alliance id, since GetActiveEffects falls back to the alliance's note.
        /// </summary>
        public int GetActiveBonusesValueByType(long allianceId, AllianceEffectsStaticData.AllianceEffectBonusType bonusType)
        {
            return GetActiveBonusesValueByType(GetActiveEffects(allianceId), bonusType);
        }

        /// <summary>
        /// Own alliance only; also requires its tactics data to have active effects and the user to
        /// be in an alliance.
        /// </summary>
        public int GetActiveBonusesValueByType(AllianceEffectsStaticData.AllianceEffectBonusType bonusType)
        {
            if (TacticsData == null || TacticsData.ActiveEffects.IsNullOrEmpty() || !User.Alliance.HasAlliance)
            {
                return 0;
            }
            return GetActiveBonusesValueByType(GetActiveEffects(Alliance.Id), bonusType);
        }

        public int GetActiveBonusesValueByType(TroopsGroupId groupId, TroopsKindId kindId)
        {
            if (TacticsData == null || TacticsData.ActiveEffects.IsNullOrEmpty() || !User.Alliance.HasAlliance)
            {
                return 0;
            }

            // Every kind other than Defensive counts as offensive.
            var isOffensive = kindId == TroopsKindId.Defensive ? false : true;

            AllianceEffectsStaticData.AllianceEffectBonusType bonusType;
            switch (groupId)
            {
                case TroopsGroupId.Artillery:
                case TroopsGroupId.Artillery2:
                    bonusType = isOffensive
                        ? AllianceEffectsStaticData.AllianceEffectBonusType.ArtileryAttack
                        : AllianceEffectsStaticData.AllianceEffectBonusType.ArtileryDefence;
                    break;

                case TroopsGroupId.Aerospace:
                case TroopsGroupId.Aerospace2:
                    bonusType = isOffensive
                        ? AllianceEffectsStaticData.AllianceEffectBonusType.AirAttack
                        : AllianceEffectsStaticData.AllianceEffectBonusType.AirDefence;
                    break;
                // Armoured groups and any unlisted group get no tactics bonus.
                case TroopsGroupId.Armoured:
                case TroopsGroupId.Armoured2:
                default:
                    return 0;
            }

            return GetActiveBonusesValueByType(GetActiveEffects(Alliance.Id), bonusType);
        }

        /// <summary>
        /// Returns the bonus of the latest history item at or after
        /// LastAllianceHistoryProcessedDate, via Clone(), or null when any input is missing.
        /// </summary>
        public Resources GetResourcesProductionBonus()
        {
            if (TacticsData == null || TacticsData.ActiveEffects.IsNullOrEmpty() ||
                EffectiveBonusesHistory.IsNullOrEmpty())
            {
                return null;
            }

            // When LastAllianceHistoryProcessedDate is null, the predicate rejects every item and
            // the result is null.
            var lastHistoryAvailableItem =
                EffectiveBonusesHistory.LastOrDefault(x => LastAllianceHistoryProcessedDate != null && x.Time >= LastAllianceHistoryProcessedDate.Value);
            return lastHistoryAvailableItem != null ? lastHistoryAvailableItem.ResourcesProductionBonus.Clone() : null;
        }

        /// <summary>
        /// Gate shared by the troop bonus getters: own tactics data with active effects, a non-null
        /// troop type, and a user not on trial.
        /// </summary>
        private bool IsAvailable(SceneObjectType troopsType)
        {
            return TacticsData != null && !TacticsData.ActiveEffects.IsNullOrEmpty() &&
                   troopsType != null && troopsType.IsTroop &&
                   !Alliance.UserIsTrial;
        }

        /// <summary>
        /// Only a cooloff still in the future is reported; one already past gives null.
        /// </summary>
        public DateTime? GetCooloffExpiration(LocationNote note)
        {
            var cooloff = GetCooloff(note);
            if (cooloff == null || cooloff.Value < AppModel.ServerTime.UtcNow)
            {
                return null;
            }

            return cooloff;
        }

        /// <summary>
        /// Applies to other alliances' cities during an active flag tournament. A flag held by the
        /// user's alliance lifts the cooloff, and otherwise a per-alliance time is checked before
        /// the general time.
        /// </summary>
        private DateTime? GetCooloff(LocationNote note)
        {
            var tournamentId = GetActiveTournamentPrototypeId();
            if (tournamentId == null)
            {
                return null;
            }

            // No cooloff when the user's alliance has no city or the note is that city itself.
            if (!Alliance.City.HasAllianceCity || !Alliance.City.Id.HasValue || note == null || note.Id == Alliance.City.Id)
            {
                return null;
            }

            if (note.CityInfo == null || note.CityInfo.CooloffData == null || !User.Alliance.HasAlliance)
            {
                return null;
            }

            var allianceId = Alliance.Id;
            // Owning a flag of the current tournament in the target city lifts any cooloff.
            if (!note.CityInfo.TournamentFlags.IsNullOrEmpty() && note.CityInfo.TournamentFlags.Any(f => f.TournamentId == tournamentId && tournamentId.HasValue && f.OwnerAllianceId == allianceId))
            {
                return null;
            }

            var cooloffInfo = note.CityInfo.CooloffData;

            var now = AppModel.ServerTime.UtcNow;
            DateTime allianceAvaliableTime;
            // A future per-alliance time wins and is returned even if the alliance is listed in
            // the cooloff exceptions.
            if (cooloffInfo.AllianeIdToAttackAvaliableTime != null &&
                cooloffInfo.AllianeIdToAttackAvaliableTime.TryGetValue(allianceId, out allianceAvaliableTime) &&
                allianceAvaliableTime > now)
            {
                return allianceAvaliableTime;
            }

            if (cooloffInfo.NextAttackAvaliableTime != null && cooloffInfo.NextAttackAvaliableTime != null &&
                cooloffInfo.NextAttackAvaliableTime.Value > now)
            {
                if (cooloffInfo.AllianceIdToCooloffExceptions != null && cooloffInfo.AllianceIdToCooloffExceptions.Contains(allianceId)) // Ignore cooloff for this attackers
                {
                    return null;
                }
                return cooloffInfo.NextAttackAvaliableTime;
            }

            return null;
        }

        #endregion

        /// <summary>
        /// Effects are filtered to those active now, and effects whose type is unknown to the
        /// static data are skipped.
        /// </summary>
        private int GetActiveBonusesValueByType(List<AllianceTacticsEffect> effects, AllianceEffectsStaticData.AllianceEffectBonusType bonusType)
        {
            if (effects.IsNullOrEmpty())
            {
                return 0;
            }

            if (StaticTacticsData == null)
            {
                return 0;
            }

            // Effects whose type is not Buff subtract their value. For example, a +10 buff and
            // a 4-point debuff of the same bonus type sum to 6.
            return GetNormalizedEffects(effects).Select(b => StaticTacticsData.GetEffectType(b.TypeId))
                .Where(
                    t => t != null && t.BonusType == bonusType)
                .Sum(t =>
                     !t.ApplyingType.Equals(AllianceEffectsStaticData.AllianceEffectApplyingType.Buff)
                    ? -t.Value : t.Value);
        }

        /// <summary>
        /// A city qualifies when its alliance is not marked deleted, its level reaches the minimum,
        /// and its age in days is strictly above the minimum; both minimums come from the
        /// tournament's alliance filter, else from feature settings. With minDays 3, a city 3.5
        /// days old passes and one exactly 3 days old does not.
        /// </summary>
        public bool IsAllianceCityInTournament(LocationNote note)
        {
            if (note == null || note.CityInfo == null) return false;
            var tournamentId = GetActiveTournamentPrototypeId();
            if (tournamentId == null) return false;

            if (note.CityInfo.AllianceId != null)
            {
                var allianceNote = AppModel.AllianceNotes[note.CityInfo.AllianceId.Value];
                if (allianceNote != null && allianceNote.DeletionTime != null)
                {
                    return false;
                }
            }

            var tournamentState = GetTournamentQuestState();
            // tournamentState is the same quest state that just gave a non-null prototype id, so
            // it is not null here.
            var tournamentQuestCompletion = tournamentState.Completions.Find(c => c.Tournament != null);
            var minLevel = tournamentQuestCompletion.Tournament.AllianceFilter == null || !tournamentQuestCompletion.Tournament.AllianceFilter.MinAllianceCityLevel.HasValue ?
                AppModel.Settings.Features.AllianceCityFlag.MinAllianceCityLevel : tournamentQuestCompletion.Tournament.AllianceFilter.MinAllianceCityLevel.Value;
            var minDays = tournamentQuestCompletion.Tournament.AllianceFilter == null || !tournamentQuestCompletion.Tournament.AllianceFilter.MinAllianceCityDaysExists.HasValue ?
                AppModel.Settings.Features.AllianceCityFlag.MinAllianceCityDaysExists : tournamentQuestCompletion.Tournament.AllianceFilter.MinAllianceCityDaysExists.Value;

            return note.CityInfo.Level >= minLevel &&
                (AppModel.ServerTime.UtcNow - note.CityInfo.TimeCreated).TotalDays > minDays;
        }


        /// <summary>
        /// The last recorded prototype id is treated as the current tactics tournament.
        /// </summary>
        public int? GetTacticsTournamentPrototypeId()
        {
            if (TacticsData != null && !EnumerableUtility.IsNullOrEmpty(TacticsData.PrototypeIds))
            {
                return TacticsData.PrototypeIds.LastOrDefault();
            }

            return null;
        }

        public int? GetActiveTournamentPrototypeId()
        {
            var activeTournamentQuestState = GetTournamentQuestState();
            return activeTournamentQuestState == null ? null : (int?)activeTournamentQuestState.PrototypeId;
        }

        /// <summary>
        /// Scans from the end of the list, so the latest entry that has a tournament completion and
        /// a quest weighting AllianceCityFlags wins.
        /// </summary>
        private QuestState GetTournamentQuestState()
        {
            if (User.GlobalEvents.Tournaments == null)
            {
                return null;
            }

            var i = User.GlobalEvents.Tournaments.Count;
            while (i-- > 0)
            {
                var tournament = User.GlobalEvents.Tournaments[i];
                if (tournament.Completions == null)
                {
                    continue;
                }

                var qComp = tournament.Completions.Find(c => c.Tournament != null);
                if (qComp == null)
                {
                    continue;
                }

                var quest = User.Quests[tournament.QuestId];
                if (quest.StatisticsWeights == null) continue;
                if (quest.StatisticsWeights.Exists(w => w.StatsType == TournamentStatsType.AllianceCityFlags))
                {
                    return tournament;
                }
            }

            return null;
        }

        /// <summary>
        /// Sums the points of the user city's flags for this tournament and, if one of them is
        /// owned by the user's alliance, multiplies by 1 + percent/100 before flooring. For
        /// example, 40 + 60 points with a 25 percent bonus gives 125.
        /// </summary>
        public double GetOwnTournamentPoints(UserReadGuard user, long tournamentId)
        {
            var flags = user.Alliance.City.TournamentFlags;
            var result = 0d;
            if (flags != null)
                result = flags.Where(f => f.TournamentId == tournamentId).Sum(f => f.Points);
            if (flags != null && flags.Any(f => f.TournamentId == tournamentId && f.OwnerAllianceId == user.Alliance.UserAllianceId))
                result *= (AppModel.Settings.Features.AllianceCityFlag.OwnFlagKeepingBonusPercent / 100.0) + 1;
            return Math.Floor(result);
        }

        /// <summary>
        /// Sums this tournament's flag points, adds the league's weight for a city not yet edited
        /// in the tournament, and applies the keeping multiplier. Because &amp;&amp; binds tighter
        /// than ||, the multiplier applies when the city owns a flag or when it is not edited. For
        /// example, 30 points plus a league weight of 20 with 10 percent gives floor(55.0) = 55.
        /// </summary>
        public double GetTournamentPoints(LocationNote location, int? leagueId)
        {
            if (location == null || location.CityInfo == null) return 0;

            var tournamentId = GetActiveTournamentPrototypeId();
            if (tournamentId == null) return 0;

            var flags = location.CityInfo.TournamentFlags;
            var result = 0d;
            if (flags != null)
                result = flags.Where(f => f.TournamentId == tournamentId).Sum(f => f.Points);

            // Without a leagueId this stays false, so no weight is added but the multiplier still
            // applies through !isEdittedFlag.
            var isEdittedFlag = leagueId.HasValue && location.CityInfo.CheckIsEditedInTournament(location.Id, tournamentId.Value);
            if (!isEdittedFlag && leagueId.HasValue)
            {
                result += GetFlagPointsWeightByLeagueId(leagueId.Value);
            }

            if (flags != null && flags.Any(f => f.TournamentId == tournamentId && f.OwnerCityId == location.Id) || !isEdittedFlag)
                result *= (AppModel.Settings.Features.AllianceCityFlag.OwnFlagKeepingBonusPercent / 100.0) + 1;
            return Math.Floor(result);
        }

        /// <summary>
        /// Resolves the alliance's city through the notes; no note or no city id gives 0.
        /// </summary>
        public double GetTournamentPoints(long allianceId, int? leagueId)
        {
            var allianceNote = AppModel.AllianceNotes[allianceId];
            if (allianceNote == null || !allianceNote.AllianceCityId.HasValue) return 0;

            return GetTournamentPoints(AppModel.LocationNotes[allianceNote.AllianceCityId.Value], leagueId);
        }

        /// <summary>
        /// Removes repeated weights while keeping first-seen order, e.g. [10, 20, 20, 30] becomes
        /// [10, 20, 30]; a category is an index into this list.
        /// </summary>
        public List<int> GetUniqueAllianceFlagWeights()
        {
            var weights = AppModel.Settings.Features.AllianceCityFlag.AllianceFlagsWeights;

            if (weights == null) return null;

            var now = new List<int>();
            foreach (var weight in weights)
            {
                if (now.Contains(weight))
                    continue;
                now.Add(weight);
            }
            return now;
        }

        /// <summary>
        /// Treats leagueId as one-based and clamps at the top: with four weights, league 2 reads
        /// index 1 and league 7 reads index 3.
        /// </summary>
        public double GetFlagWeightByLeagueId(int leagueId)
        {
            var weights = AppModel.Settings.Features.AllianceCityFlag.AllianceFlagsWeights;

            var index = leagueId - 1;
            if (leagueId >= weights.Length)
                index = weights.Length - 1;
            return weights[index];
        }

        /// <summary>
        /// Treats leagueId as a zero-based index clamped to the array: with four weights, -1 reads
        /// index 0 and 9 reads index 3.
        /// </summary>
        public int GetFlagPointsWeightByLeagueId(long leagueId)
        {
            var weights = AppModel.Settings.Features.AllianceCityFlag.AllianceFlagsWeights;

            if (weights == null) return 0;

            var index = leagueId;
            if (leagueId < 0)
                index = 0;
            if (leagueId >= weights.Length)
                index = weights.Length - 1;
            return weights[index];
        }

        /// <summary>
        /// A category id past the end of the unique list gives 0.
        /// </summary>
        public int GetFlagPointsWeightByCategoryId(int categoryId)
        {
            var weights = GetUniqueAllianceFlagWeights();
            if (weights == null || categoryId >= weights.Count) return 0;

            return weights[categoryId];
        }


        /// <summary>
        /// Points not present among the weights map to category 0, the same as the first category.
        /// </summary>
        public int GetFlagCategoryByPoints(int pointsValue)
        {
            var weights = GetUniqueAllianceFlagWeights();
            if (weights == null) return 0;

            return weights.Contains(pointsValue) ? weights.IndexOf(pointsValue) : 0;
        }

        /// <summary>
        /// Maps a league to its clamped weight, then to that weight's category.
        /// </summary>
        public int GetFlagCategoryByLeagueId(long leagueId)
        {
            var weights = AppModel.Settings.Features.AllianceCityFlag.AllianceFlagsWeights;
            if (weights == null) return 0;

            var index = leagueId;
            if (leagueId < 0)
                index = 0;
            if (leagueId >= weights.Length)
                index = weights.Length - 1;

            return GetFlagCategoryByPoints(weights[index]);
        }

        /// <summary>
        /// The user's own alliance counts only flags already in its city, with no extra flag; other
        /// alliances go through GetLocationFlagsAmount, with the note looked up by the absolute
        /// value of the city id.
        /// </summary>
        public int GetFlagsAmount(UserReadGuard user, long allianceId)
        {
            var tournamentId = GetActiveTournamentPrototypeId();
            if (tournamentId == null)
            {
                return 0;
            }

            if (allianceId == user.Alliance.Id)
            {
                return user.Alliance.City.TournamentFlags == null ? 0 : user.Alliance.City.TournamentFlags.Count(f => f.TournamentId == tournamentId.Value);
            }

            var allianceNote = AppModel.AllianceNotes[allianceId];
            if (allianceNote == null || !allianceNote.AllianceCityId.HasValue)
            {
                return 0;
            }
            var location = AppModel.LocationNotes[Math.Abs(allianceNote.AllianceCityId.Value)];
            return GetLocationFlagsAmount(location, tournamentId.Value);
        }

        /// <summary>
        /// A city not yet edited in this tournament counts one extra flag: two flags and not edited
        /// give 3.
        /// </summary>
        private int GetLocationFlagsAmount(LocationNote note, int tournamentId)
        {
            if (note == null || note.CityInfo == null || note.CityInfo.TournamentFlags == null)
            {
                return 0;
            }

            var amount = note.CityInfo.TournamentFlags.Count(f => f.TournamentId == tournamentId);
            if (!note.CityInfo.CheckIsEditedInTournament(note.Id, tournamentId))
            {
                amount++;
            }

            return amount;
        }

        /// <summary>
        /// Without an active flag tournament the amount is 0.
        /// </summary>
        public int GetLocationFlagsAmount(LocationNote note)
        {
            var tournamentId = GetActiveTournamentPrototypeId();
            return tournamentId != null ? GetLocationFlagsAmount(note, tournamentId.Value) : 0;
        }
    }
}
