/*
 * Wraps the dragon part of a user's game data: a read-only base class exposes it and a derived
 * class changes it. Base getters fall back to an empty string, zero or null while no dragon data
 * exists. Every derived setter and adder first calls TryInitialize, which creates the dragon data
 * with defaults from settings. Monster hits come from a stored hit list and are counted in
 * HitsMade; PurgeHits hands the count out, UndoPurgeHits returns it, and ApplyHits replays it.
 * Research and hit-refresh finish times are rescaled whenever the power of their acceleration
 * effect changes.
 */
#region Usings

using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Assets.Core.Dependencies.Logging;
using Assets.Core.Model.Common.Events;
using Assets.Core.Model.Gameplay.Dragon.Data;
using Assets.Core.Model.Gameplay.Effects;
using Assets.Core.Model.Gameplay.Normalization;
using Assets.Core.Model.Gameplay.Quests;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Gameplay.Users;
using Assets.Core.Model.Gameplay.Users.Data;

#endregion

namespace Assets.Core.Model.Gameplay.Dragon
{
    /// <summary>
    /// Read-only view over the user's dragon data; every getter reads through GameData on each
    /// call, so it always reflects the current data object.
    /// </summary>
    public abstract class DragonWrapperReadOnly
    {
        #region Constants and Fields

        protected static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public UserEvent OnChanged = new UserEvent("DragonWrapper.OnChanged");
        /// <summary>
        /// Number of hits taken through TryMakeHit and not yet handed out by PurgeHits; ApplyHits
        /// replays exactly this many.
        /// </summary>
        protected int HitsMade;

        protected readonly EffectWrapper EffectWrapper;
        protected readonly ResourceWrapper ResourceWrapper;
        protected readonly GlobalEventsWrapper GlobalEventsWrapper;
        protected readonly UserGameData GameData;

        #endregion

        #region Constructors

        protected DragonWrapperReadOnly(User user, EffectWrapper effect, ResourceWrapper resources, GlobalEventsWrapper globalEvents)
        {
            GameData = user.GameData.MustBeUpdatable();
            EffectWrapper = effect;
            ResourceWrapper = resources;
            GlobalEventsWrapper = globalEvents;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Not cached: reads and writes go to GameData.DragonData, so data assigned there elsewhere
        /// is seen here at once.
        /// </summary>
        protected UserDragonData DragonData
        {
            get { return GameData.DragonData; }
            set { GameData.DragonData = value; }
        }

        /// <summary>
        /// False until TryInitialize in the derived class creates the data, or until data is
        /// assigned to GameData.
        /// </summary>
        public bool HasData { get { return DragonData != null; } }

        public string Name { get { if (!HasData) { return string.Empty; } return DragonData.DragonName; } }

        public double Points { get { if (!HasData) { return 0; } return DragonData.DragonPoints; } }

        public int RenameCount { get { if (!HasData) { return 0; } return DragonData.RenameCount; } }

        public DragonResources Resources { get { if (!HasData) { return null; } return DragonData.Resources; } }

        public int MaxActiveAbilitites { get { if (!HasData) { return 0; } return DragonData.MaxActiveAbilitites; } }

        public int TodayActivationCount { get { if (!HasData) { return 0; } return DragonData.TodayActivationCount; } }

        public DateTime? ActivationFinishTime { get { if (!HasData) { return null; } return DragonData.ActivationFinishTime; } }

        public IEnumerable<Ability> Abilities { get { if (!HasData) { return null; } return DragonData.Abilities; } }

        /// <summary>
        /// Returns a lazy projection over the live dictionary, so later changes show up when it is
        /// enumerated, and changing the dictionary during enumeration throws.
        /// </summary>
        public IEnumerable<int> SelectedAbilities
        {
            get
            {
                if (HasData && DragonData.SelectedAbilitiesLevelById != null)
                {
                    var kvpset = DragonData.SelectedAbilitiesLevelById;
                    var ids = kvpset.Select(pair => pair.Key);

                    return ids;
                }
                return null;
            }
        }

        public Dictionary<int, int> SelectedAbilitiesLevelById { get { if (!HasData) { return null; } return DragonData.SelectedAbilitiesLevelById; } }

        public int MonsterId { get { if (!HasData) { return 0; } return DragonData.MonsterId; } }

        public int HitsCount { get { if (!HasData) { return 0; } return DragonData.HitsCount; } }

        public int TodayFightsCount { get { if (!HasData) { return 0; } return DragonData.TodayFightsCount; } }

        public double MonsterMaxHealth { get { if (!HasData) { return 0; } return DragonData.MonsterMaxHealth; } }

        /// <summary>
        /// Reward is the monster's maximum health times the configured coefficient, e.g. 1000
        /// health with a coefficient of 0.1 gives 100.
        /// </summary>
        public double BattleRewardPoints
        {
            get
            {
                if (!HasData) { return 0; }

                var lastHitRewardPercent = AppModel.Settings.Features.Dragon.MonsterLastHitPowerCoef;
                return DragonData.MonsterMaxHealth*lastHitRewardPercent;
            }
        }

        public DateTime? HitsRefreshTime { get { if (!HasData) { return null; } return DragonData.HitsRefreshTime; } }

        public DateTime? LastRefreshTime { get { if (!HasData) { return null; } return DragonData.LastRefreshTime; } }

        public IEnumerable<Hit> Hits { get { if (!HasData) { return null; } return DragonData.MonsterHitsList; } }

        #endregion

        #region Public

        /// <summary>
        /// SingleOrDefault throws if two owned abilities share a type id, so the ability list is
        /// expected to hold at most one per type.
        /// </summary>
        public Ability GetAbility(int id)
        {
            if (!HasData) { return null; }
            return DragonData.Abilities.SingleOrDefault(s => s.TypeId == id);
        }

        /// <summary>
        /// False while any research is in progress. Otherwise true if some ability type is either
        /// not owned yet or owned below its last level. For example, with types A and B, and A
        /// owned at level 3 of 3, B is missing, so the result is true.
        /// </summary>
        public bool CanResearchAbilityNow()
        {
            if (HasData && Abilities.Any(a => a.ConstructionInfo.IsInProgress))
            {
                return false;
            }

            var inLabAbilities = HasData ? DragonData.Abilities : new List<Ability>();

            foreach (var abilityType in StaticData.Current.DragonAbilitiesData.AbilityTypes)
            {
                // Despite its name, this stays true only when no owned ability has this type id,
                // meaning the type can still be started.
                var allResearched = true;

                for (int i = 0; i < inLabAbilities.Count; i++)
                {
                    var inLab = inLabAbilities[i];
                    if (inLab.TypeId != abilityType.Id)
                    {
                        continue;
                    }
                    allResearched = false;

                    // Max level equals the number of level entries for the type, so any other
                    // level means another level can still be researched.
                    if (inLab.ConstructionInfo.Level != inLab.AbilityType.LevelInfos.Count)
                    {
                        return true;
                    }
                }

                if (allResearched)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// All three parts of the price must be covered; a null dragon-resources or user-resources
        /// part counts as covered.
        /// </summary>
        public bool IsEnough(AbilityImprovementPrice price)
        {
            if (!HasData) { return false; }

            if (price.DragonPoints > DragonData.DragonPoints) { return false; }

            if (price.DragonResources != null && !IsEnough(price.DragonResources))
            {
                return false;
            }

            if (price.Resources != null && !ResourceWrapper.IsEnough(price.Resources))
            {
                return false;
            }

            return true;
        }

        public bool IsEnough(DragonResources resources)
        {
            if (!HasData) { return false; }

            return DragonData.Resources.CanSubstract(resources);
        }

        /// <summary>
        /// Compared with the game data's normalization time rather than the wall clock, so it
        /// agrees with other time-based checks on the same data.
        /// </summary>
        public bool IsActive()
        {
            return ActivationFinishTime != null && ActivationFinishTime.Value > GameData.NormalizationTime;
        }

        /// <summary>
        /// The daily fight limit is checked first; below it, a battle exists only while hits
        /// remain.
        /// </summary>
        public bool HasBattle()
        {
            var noFightsAvailable = TodayFightsCount >= AppModel.Settings.Features.Dragon.MaxFightsPerDay;
            if (noFightsAvailable){
                return false;
            }
            return HitsCount > 0;
        }

        /// <summary>
        /// Sums the activation price of the current level of each owned ability whose type id is
        /// requested; requested ids not owned add nothing. Levels are 1-based, e.g. level 2 reads
        /// LevelInfos[1], so requested abilities are expected to be at least level 1.
        /// </summary>
        public DragonResources GetActivationPrice(IEnumerable<int> ablitiesIds)
        {
            if (ablitiesIds == null) { return new DragonResources(); }

            var ids = new HashSet<int>(ablitiesIds);
            var result = new DragonResources();

            if (Abilities != null)
            {
                foreach (var ability in Abilities)
                {
                    if (!ids.Contains(ability.TypeId))
                    {
                        continue;
                    }

                    var type = ability.AbilityType;

                    var activationPrice = type.LevelInfos[ability.ConstructionInfo.Level - 1].ActivationPrice;
                    if (activationPrice != null)
                    {
                        result.Add(activationPrice);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Keeps owned abilities at level above zero that have an effect and are not in the slot
        /// group. When checkIfHidden is set, it also drops abilities whose HidesByAbilityId ability
        /// is owned at level above zero. The result is lazy and reads Abilities when enumerated.
        /// </summary>
        public IEnumerable<Ability> GetActivableAbilities(bool checkIfHidden = true)
        {
            return Abilities.Where
                (ability =>
                 {
                     var isNotSlotAbility = ability.AbilityType.GroupId != AbilityGroupId.Slot;
                     var hasEffect = ability.AbilityType.EffectTypeId > 0;
                     var isHiddenByOtherAbilities = checkIfHidden && ability.AbilityType.HidesByAbilityId != null &&
                                                    Abilities.Any(ab => ab.TypeId == ability.AbilityType.HidesByAbilityId && ab.ConstructionInfo.Level > 0);

                     var hasLevelGreaterThenZero = ability.ConstructionInfo.Level > 0;

                     return isNotSlotAbility && hasEffect && !isHiddenByOtherAbilities && hasLevelGreaterThenZero;
                 });
        }

        /// <summary>
        /// Returns null for an unknown type and an empty list when the type needs nothing. If the
        /// dragon owns no abilities, it returns every requirement; otherwise only the unmet ones,
        /// and that result is lazy.
        /// </summary>
        public IEnumerable<RequiredAbility> GetRequiredAbilities(int typeId)
        {
            var ability = StaticData.Current.DragonAbilitiesData.GetAbilityType(typeId);
            if (ability == null)
            {
                return null;
            }

            if (ability.RequiredAbilities == null || ability.RequiredAbilities.Count == 0)
            {
                return new List<RequiredAbility>();
            }

            if (Abilities == null || !Abilities.Any())
            {
                return ability.RequiredAbilities;
            }

            return ability.RequiredAbilities.Where(IsRequired);
        }

        /// <summary>
        /// True means something is still missing: either the type is unknown or at least one
        /// requirement is unmet.
        /// </summary>
        public bool HasRequired(int typeId)
        {
            var req = GetRequiredAbilities(typeId);
            return req == null || req.Any();
        }

        #endregion

        #region Non-Public

        /// <summary>
        /// A requirement is unmet when the required ability is not owned or its level is below the
        /// required level.
        /// </summary>
        bool IsRequired(RequiredAbility req)
        {
            if (Abilities == null) { return true; }

            var available = Abilities.FirstOrDefault(ability => ability.TypeId == req.AbilityTypeId);
            if (available == null) { return true; }

            var isRequired = available.ConstructionInfo.Level < req.RequiredLevel;
            return isRequired;
        }

        #endregion

        /// <summary>
        /// Health left is the summed damage of hits not yet used, e.g. damages 30, 20 and 50 with
        /// the first used give 70.
        /// </summary>
        public double GetCurrentMonsterHealth()
        {
            var currentMonsterHealth = DragonData == null ? 0 : DragonData.MonsterHitsList.Where(hit => !hit.Used).Sum(hit => hit.Damage);
            return currentMonsterHealth;
        }

        /// <summary>
        /// The base research seconds are shortened by the current research-acceleration effect
        /// power through ConstructionData.GetConstructionTicks3.
        /// </summary>
        public TimeSpan GetAbilityImprovementTime(AbilityTypeLevelInfo abilityLevelInfo)
        {
            var accelerationPercent = EffectWrapper.GetPowerEffect(EffectTypeId.DragonAbilitiesResearchAcceleration);
            var orgTime = TimeSpan.FromSeconds(abilityLevelInfo.ImprovementSeconds);
            var ticks = ConstructionData.GetConstructionTicks3(orgTime, accelerationPercent);
            return TimeSpan.FromTicks(ticks);
        }

        public double GetLeftHitsRefreshSeconds()
        {
            if (HitsRefreshTime == null) { return 0.0; }
            // Measured from normalization time, so it turns negative once that time has passed the
            // refresh time.
            return (HitsRefreshTime.Value - GameData.NormalizationTime).TotalSeconds;
        }

        /// <summary>
        /// Seconds from the game data's normalization time to the next midnight of the server's UTC
        /// date, e.g. normalization time 22:00 gives 7200.
        /// </summary>
        public double GetLeftBattlesRefreshSeconds()
        {
            var now = AppModel.ServerTime.UtcNow;
            var seconds = (now.Date.AddDays(1) - GameData.NormalizationTime).TotalSeconds;
            return seconds;
        }
    }

    /// <summary>
    /// Adds mutators; each settable property hides the base one with new, so code holding a
    /// DragonWrapperReadOnly reference sees only the getters.
    /// </summary>
    public class DragonWrapper : DragonWrapperReadOnly
    {
        #region Constructors

        public DragonWrapper(User user, EffectWrapper effect, ResourceWrapper resources, GlobalEventsWrapper globalEvents)
            : base(user, effect, resources, globalEvents)
        {

        }

        #endregion

        #region Properties

        #region Name

        /// <summary>
        /// Like every setter below, it creates default dragon data first, so setting a value on a
        /// user without a dragon creates one.
        /// </summary>
        public new string Name
        {
            get { return base.Name; }
            set
            {
                TryInitialize();

                DragonData.DragonName = value;
            }
        }

        #endregion

        #region RenameCount

        public new int RenameCount
        {
            get { return base.RenameCount; }
            set
            {
                TryInitialize();

                DragonData.RenameCount = value;
            }
        }

        #endregion

        #region Points

        public new double Points
        {
            get { return base.Points; }
            set
            {
                TryInitialize();

                DragonData.DragonPoints = value;
            }
        }

        #endregion

        #region MonsterId

        public new int MonsterId
        {
            get { return base.MonsterId; }
            set
            {
                TryInitialize();

                DragonData.MonsterId = value;
            }
        }

        #endregion

        #region HitsCount

        public new int HitsCount
        {
            get { return base.HitsCount; }
            set
            {
                TryInitialize();

                DragonData.HitsCount = value;
            }
        }

        #endregion

        #region TodayFights

        public new int TodayFightsCount
        {
            get { return base.TodayFightsCount; }
            set
            {
                TryInitialize();

                DragonData.TodayFightsCount = value;
            }
        }

        #endregion

        #region MonsterMaxHealth

        public new double MonsterMaxHealth
        {
            get { return base.MonsterMaxHealth; }
            set
            {
                TryInitialize();

                DragonData.MonsterMaxHealth = value;
            }
        }

        #endregion

        #region HitsRefreshTime

        public new DateTime? HitsRefreshTime
        {
            get { return base.HitsRefreshTime; }
            set
            {
                TryInitialize();

                DragonData.HitsRefreshTime = value;
            }
        }

        #endregion

        #region LastRefreshTime

        public new DateTime? LastRefreshTime
        {
            get { return base.LastRefreshTime; }
            set
            {
                TryInitialize();

                DragonData.LastRefreshTime = value;
            }
        }

        #endregion

        #region LastHit

        /// <summary>
        /// Only successful hits are counted, so HitsMade matches the hits actually consumed here.
        /// </summary>
        public Hit TryMakeHit()
        {
            var hit = TryMakeHitImpl();
            if (hit != null)
            {
                HitsMade++;
            }

            return hit;
        }

        /// <summary>
        /// Consumes the first unused hit in list order: it marks the hit used, spends one hit
        /// charge, credits the hit's points and raises the global monster-hit event. It reads
        /// DragonData without a HasData check, so the data must already exist.
        /// </summary>
        Hit TryMakeHitImpl()
        {
            if (DragonData.HitsCount <= 0){
                return null;
            }
            var hit = DragonData.MonsterHitsList.FirstOrDefault(h => !h.Used);
            if (hit == null) { return null; }

            hit.Used = true;
            DragonData.HitsCount--;
            DragonData.DragonPoints += hit.Points;

            GlobalEventsWrapper.DragonMonsterHit(hit.Points);

            return hit;
        }

        /// <summary>
        /// Re-consumes HitsMade hits on the current data without changing the counter, so calling
        /// it twice applies them twice; it stops taking effect once charges or unused hits run out.
        /// </summary>
        public void ApplyHits()
        {
            for (int i = 0; i < HitsMade; i++)
            {
                TryMakeHitImpl();
            }
        }

        /// <summary>
        /// Stores a new list built from the given hits, so later changes to the caller's collection
        /// are not reflected.
        /// </summary>
        public void SetHits(IEnumerable<Hit> hits)
        {
            TryInitialize();

            DragonData.MonsterHitsList = new List<Hit>(hits);
        }
        #endregion

        #region MaxActiveAbilitites

        public new int MaxActiveAbilitites
        {
            get { return base.MaxActiveAbilitites; }
            set
            {
                TryInitialize();

                DragonData.MaxActiveAbilitites = value;
            }
        }

        #endregion

        #region SelectedAbilities

        public new Dictionary<int, int> SelectedAbilitiesLevelById
        {
            get { return HasData ? DragonData.SelectedAbilitiesLevelById : null; }
            set
            {
                TryInitialize();

                DragonData.SelectedAbilitiesLevelById = value;
            }
        }

        #endregion

        #region TodayActivationCount

        public new int TodayActivationCount
        {
            get { return base.TodayActivationCount; }
            set
            {
                TryInitialize();

                DragonData.TodayActivationCount = value;
            }
        }

        #endregion

        #region ActivationFinishTime

        public new DateTime? ActivationFinishTime
        {
            get { return base.ActivationFinishTime; }
            set
            {
                TryInitialize();

                DragonData.ActivationFinishTime = value;
            }
        }

        #endregion

        #endregion

        #region Public

        #region Abilities

        /// <summary>
        /// No check for an existing ability of the same type id, while RemoveAbility removes every
        /// ability with that id.
        /// </summary>
        public void AddAbility(Ability added)
        {
            TryInitialize();

            DragonData.Abilities.Add(added);
        }

        public void RemoveAbility(Ability removed)
        {
            // Unlike the other mutators, removal does not create data; it logs an error and
            // returns.
            if (!HasData) { Log.Error("Can't remove Ability DragonData not created yet!"); return; }

            DragonData.Abilities.RemoveAll(a => a.TypeId == removed.TypeId);
        }

        #endregion

        #region Resources

        public void AddResources(DragonResources resources)
        {
            TryInitialize();

            DragonData.Resources.Add(resources);
        }

        public void SubstractResources(DragonResources resources)
        {
            TryInitialize();

            DragonData.Resources.Substract(resources);
        }

        /// <summary>
        /// Credits all three parts of a price: dragon points, dragon resources and user resources;
        /// null parts are skipped.
        /// </summary>
        public void AddResources(AbilityImprovementPrice price)
        {
            TryInitialize();

            Points += price.DragonPoints;

            if (price.DragonResources != null)
            {
                AddResources(price.DragonResources);
            }

            if (price.Resources != null)
            {
                ResourceWrapper.Add(price.Resources);
            }
        }

        /// <summary>
        /// Does not check that the price is affordable; IsEnough(price) is that check.
        /// </summary>
        public void SubstractResources(AbilityImprovementPrice price)
        {
            TryInitialize();

            Points -= price.DragonPoints;

            if (price.DragonResources != null)
            {
                SubstractResources(price.DragonResources);
            }

            if (price.Resources != null)
            {
                ResourceWrapper.Substract(price.Resources);
            }
        }

        #endregion

        #region Hits

        /// <summary>
        /// Returns the count and resets it to zero, or null when nothing was made. For example,
        /// three hits give 3 and the counter becomes 0.
        /// </summary>
        public int? PurgeHits()
        {
            if (HitsMade == 0)
            {
                return null;
            }

            var result = HitsMade;

            HitsMade = 0;

            return result;
        }

        /// <summary>
        /// Adds the count back instead of restoring it, so hits made in between are kept, e.g.
        /// UndoPurgeHits(3) after one more hit leaves 4; null adds nothing.
        /// </summary>
        public void UndoPurgeHits(int? hitsMade)
        {
            HitsMade += hitsMade == null ? 0 : hitsMade.Value;
        }

        #endregion

        #endregion

        #region NonPublic

        /// <summary>
        /// Does nothing when data exists. Otherwise it creates empty resources and abilities, one
        /// active ability slot, and the hit count, first-fight hit list and monster health taken
        /// from dragon settings.
        /// </summary>
        void TryInitialize()
        {
            if (DragonData != null)
            {
                return;
            }

            DragonData = new UserDragonData
                {
                    Resources = new DragonResources(),
                    Abilities = new List<Ability>(),
                    MaxActiveAbilitites = 1,
                    HitsCount = AppModel.Settings.Features.Dragon.MaxHits,
                    MonsterHitsList = AppModel.Settings.Features.Dragon.FirstFightHitListTemplate,
                    MonsterMaxHealth = AppModel.Settings.Features.Dragon.MonsterMaxHealth,
                };
        }

        /// <summary>
        /// Rescales remaining research time when the research-acceleration power differs from the
        /// one stored in the data, then stores the new power as the baseline for the next change.
        /// It reads DragonData without a HasData check.
        /// </summary>
        public void UpdateAbilitiesAcceleration(DateTime time)
        {
            if (!AppModel.Settings.Features.Dragon.Enabled) { return; }

            var accelerationPower = EffectWrapper.GetPowerEffect(EffectTypeId.DragonAbilitiesResearchAcceleration);
            if (accelerationPower == DragonData.ResearchAcceleration)
            {
                return;
            }

            // Ratio of speed factors: with old power 0 and new power 25, k = 125 / 100 = 1.25, so
            // 100 minutes left become 80.
            var k = (100.0 + accelerationPower) / (100.0 + DragonData.ResearchAcceleration);

            var abilities = DragonData.Abilities.Where(s => s.ConstructionInfo.ConstructionStartTime != null);
            foreach (var ability in abilities)
            {
                var endTime = ability.ConstructionInfo.ConstructionFinishTime;
                if (endTime == null) { continue; }

                var end = ability.ConstructionInfo.ConstructionFinishTime.Value;
                // Only the time still left after the given moment is scaled; the new finish is
                // moved to the normalized time grid.
                var newEnd = time.AddTicks((long) ((end.Ticks - time.Ticks)*(1.0/k)));
                ability.ConstructionInfo.ConstructionFinishTime = Normalizer.NormalizeTime(newEnd);
            }

            DragonData.ResearchAcceleration = accelerationPower;
        }

        /// <summary>
        /// Rescales the pending hit-refresh time in the same way as research time. The new power is
        /// stored before the null check, so a change made while nothing is pending does not rescale
        /// a later refresh.
        /// </summary>
        public void UpdateHitsRefreshTime(DateTime time)
        {
            if (!AppModel.Settings.Features.Dragon.Enabled) { return; }

            var oldAcceleration = DragonData.RefreshHitsAcceleration;
            var newAcceleration = EffectWrapper.GetPowerEffect(EffectTypeId.DragonHitRefreshTime);
            DragonData.RefreshHitsAcceleration = newAcceleration;

            if (DragonData.HitsRefreshTime == null) { return; }

            if (newAcceleration == oldAcceleration) { return; }

            // With old power 50 and new power 0, k = 100 / 150, so 60 seconds left become 90.
            var k = (100.0 + newAcceleration) / (100.0 + oldAcceleration);

            var end = DragonData.HitsRefreshTime.Value;
            var newEnd = time.AddTicks((long) ((end.Ticks - time.Ticks)*(1.0/k)));
            DragonData.HitsRefreshTime = Normalizer.NormalizeTime(newEnd);
        }

        /// <summary>
        /// Skipped while activation runs or when nothing is selected. A selected ability whose
        /// hiding ability is owned at level above zero is replaced in the selection by that hiding
        /// ability at its current level.
        /// </summary>
        public void UpdateSelectedAbilities()
        {
            if (IsActive() || DragonData.SelectedAbilitiesLevelById == null || !DragonData.SelectedAbilitiesLevelById.Any()){
                return;
            }

            var ids = DragonData.SelectedAbilitiesLevelById.Select(x => x.Key);
            // Pairs are collected first because the selection dictionary cannot be changed while
            // its keys are being enumerated.
            var hideAbilityBySelectedAbility = new Dictionary<int, int>();
            foreach (var id in ids)
            {
                var abilityType = StaticData.Current.DragonAbilitiesData.GetAbilityType(id);
                if (abilityType.HidesByAbilityId != null)
                {
                    hideAbilityBySelectedAbility.Add(id, abilityType.HidesByAbilityId.Value);
                }
            }

            foreach (var kvp in hideAbilityBySelectedAbility)
            {
                var matchingAbility = DragonData.Abilities.SingleOrDefault(x => x.TypeId == kvp.Value && x.ConstructionInfo.Level > 0);
                if (matchingAbility != null)
                {
                    DragonData.SelectedAbilitiesLevelById.Remove(kvp.Key);
                    // The indexer overwrites, so a hiding ability that is already selected only
                    // has its level updated.
                    DragonData.SelectedAbilitiesLevelById[matchingAbility.TypeId] = matchingAbility.ConstructionInfo.Level;
                }
            }
        }

        #endregion
    }
}
