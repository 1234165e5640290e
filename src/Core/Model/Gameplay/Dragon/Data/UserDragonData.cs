/*
 * Per-user dragon state as carried in JSON, with the merge and hash used to keep it in step.
 * Update overwrites each field from another instance, sharing its reference-typed values, and
 * merges the Abilities list element by element, matched by TypeId. CalcHash folds most fields into
 * one integer. Hit is a single entry in the monster hit list.
 */
using System;
using System.Collections.Generic;
using Assets.Core.Model.Common.Collections;
using Json;

namespace Assets.Core.Model.Gameplay.Dragon.Data
{
    public class UserDragonData : IUpdatable<UserDragonData>
    {
        // Сколько очков Краса заработал игрок
        [Json.JsonAttribute("p")]
        public double DragonPoints;
        // Имя дракона
        [Json.JsonAttribute("n")]
        public string DragonName;
        // Сколько раз дракона переименовывали
        [Json.JsonAttribute("l")]
        public int RenameCount;
        // Ресурсы в наличии (жадеиты, рудиновые, опаловые)
        [Json.JsonAttribute("d")]
        public DragonResources Resources;
        // ID типа монстра (если равен нулю, то монстра нет)
        [Json.JsonAttribute("w")]
        public int MonsterId;
        [Json.JsonAttribute("h")]
        public int HitsCount;
        [Json.JsonAttribute("j")]
        public DateTime? HitsRefreshTime;
        [Json.JsonAttribute("o")]
        public List<Hit> MonsterHitsList;
        [Json.JsonAttribute("g")]
        public double MonsterMaxHealth; // DEPRECATED

        [Json.JsonAttribute("f")]
        public int TodayFightsCount;

        // Список активных дополнительных способностей игрока
        [Json.JsonAttribute("a")]
        public List<Ability> Abilities; // DEPRECTAED

        /// <summary>
        /// The values are ability levels captured by SaveAbilitiesCmd when the selection is made,
        /// so later improvements leave them unchanged until the selection is saved again.
        /// </summary>
        [Json.JsonAttribute("q")]
        public Dictionary<int, int> SelectedAbilitiesLevelById; // Dictionary<AbilityId, ConstructionObjInfo.Level>
        /// <summary>
        /// While this time lies after the normalization time, SaveAbilitiesCmd refuses a new
        /// selection.
        /// </summary>
        [Json.JsonAttribute("t")]
        public DateTime? ActivationFinishTime;
        /// <summary>
        /// SaveAbilitiesCmd enforces this only when the ActiveAbilitiesLimitEnabled setting is on.
        /// </summary>
        [Json.JsonAttribute("m")]
        public int MaxActiveAbilitites;
        [Json.JsonAttribute("c")]
        public int TodayActivationCount;
        [Json.JsonAttribute("e")]
        public DateTime? LastRefreshTime;

        [Json.JsonAttribute("r")]
        public double RefreshHitsAcceleration;
        [Json.JsonAttribute("s")]
        public double ResearchAcceleration;

        public void Update(UserEditGuard user, UserDragonData other)
        {
            DragonPoints = other.DragonPoints;
            DragonName = other.DragonName;
            RenameCount = other.RenameCount;
            // This is a reference assignment: both instances now share one DragonResources, so a
            // later Add or Substract on either shows in both.
            Resources = other.Resources;
            MonsterId = other.MonsterId;
            HitsCount = other.HitsCount;
            LastRefreshTime = other.LastRefreshTime;
            HitsRefreshTime = other.HitsRefreshTime;
            MonsterHitsList = other.MonsterHitsList;
            MonsterMaxHealth = other.MonsterMaxHealth;
            TodayFightsCount = other.TodayFightsCount;
            SelectedAbilitiesLevelById = other.SelectedAbilitiesLevelById;
            ActivationFinishTime = other.ActivationFinishTime;
            MaxActiveAbilitites = other.MaxActiveAbilitites;
            TodayActivationCount = other.TodayActivationCount;
            RefreshHitsAcceleration = other.RefreshHitsAcceleration;
            ResearchAcceleration = other.ResearchAcceleration;

            // DEPRECATED
            UpdatableUtils.UpdateAll(user, ref Abilities, other.Abilities, (t, o) => t.TypeId == o.TypeId, null, null);
        }

        public int CalcHash()
        {
            // Each step multiplies the running hash by 397 and XORs in the next field's hash.
            // Under C#'s default unchecked arithmetic the multiplication wraps silently instead of
            // throwing.
            var hash = DragonPoints.GetHashCode();
            hash = hash * 397 ^ DragonName.GetHashCode();
            hash = hash * 397 ^ RenameCount.GetHashCode();
            hash = hash * 397 ^ HitsCount.GetHashCode();
            hash = hash * 397 ^ HitsRefreshTime.GetHashCode();
            hash = hash * 397 ^ MonsterMaxHealth.GetHashCode();
            hash = hash * 397 ^ TodayFightsCount.GetHashCode();
            hash = hash * 397 ^ MaxActiveAbilitites.GetHashCode();
            hash = hash * 397 ^ TodayActivationCount.GetHashCode();
            hash = hash * 397 ^ RefreshHitsAcceleration.GetHashCode();
            hash = hash * 397 ^ ResearchAcceleration.GetHashCode();

            // DragonResources defines no GetHashCode, and List and Dictionary use the default
            // object hash. So these three terms reflect which instances are held, not their
            // contents; null contributes 0.
            hash = hash * 397 ^ (Resources != null ? Resources.GetHashCode() : 0);
            // Abilities, by contrast, are hashed by content through each Ability.CalcHash.
            hash = hash * 397 ^ (Abilities != null ? UpdatableUtils.CalcHash(Abilities, a => a.CalcHash()) : 0);
            hash = hash * 397 ^ (MonsterHitsList != null ? MonsterHitsList.GetHashCode() : 0);

            hash = hash * 397 ^ (SelectedAbilitiesLevelById != null ? SelectedAbilitiesLevelById.GetHashCode() : 0);
            hash = hash * 397 ^ (ActivationFinishTime.HasValue ? ActivationFinishTime.GetHashCode() : 0);
            return hash;
        }
    }

    public class Hit
    {
        [Json.JsonAttribute("u")]
        public bool Used;
        [Json.JsonAttribute("d")]
        public double Damage;
        [Json.JsonAttribute("p")]
        public double Points;
    }
}
