/*
 * Read access to the player's gem data and to the troop bonuses the active gems give. Every list
 * getter returns null while no gem data exists. Each bonus sum goes through GetBonuses, which
 * keeps only the active gems whose type lists the troop type and whose level has a bonus, then
 * adds up the wanted part of each bonus. The user's game data is taken once in the constructor and
 * is read again on each call.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Core.Model.Common.Collections;
using Assets.Core.Model.Common.Events;
using Assets.Core.Model.Gameplay.Common.SceneObjects;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Core.Model.Gameplay.Gems.Data;
using Assets.Core.Model.Gameplay.Users;
using Assets.Core.Model.Gameplay.Users.Data;

namespace Assets.Core.Model.Gameplay.Gems
{
    /// <summary>
    /// The player's gems: those kept and those set into the gem slots. Only active gems give their
    /// level's bonus, to the troop types their type lists.
    /// </summary>
    public abstract class GemWrapperReadOnly
    {
        /// <summary>
        /// Queued by GemWrapper when the kept or active gem lists change.
        /// </summary>
        public readonly UserEvent OnChanged = new UserEvent("GemWrapper.OnChanged");

        protected readonly UserGameData GameData;

        protected GemWrapperReadOnly(User user)
        {
            GameData = user.GameData.MustBeUpdatable();
        }

        protected UserGemData Data
        {
            get { return GameData.GemData; }
        }

        /// <summary>
        /// While this is false, the list properties below return null rather than an empty list.
        /// </summary>
        public bool HasData
        {
            get { return Data != null; }
        }

        public CachedList<SceneObject, long> Gems
        {
            get { return HasData ? Data.Gems : null; }
        }

        public List<SceneObject> ActiveGems
        {
            get { return HasData ? Data.ActiveGems : null; }
        }

        /// <summary>
        /// How many gem slots are open; null when the server has not counted them.
        /// </summary>
        public int? ActiveGemsCount
        {
            get { return HasData ? Data.ActiveGemsCount : null; }
        }

        public List<int> ActivatedSlots
        {
            get { return HasData ? Data.ActivatedSlots : null; }
        }

        public SceneObject Get(long id)
        {
            // Null when there is no gem data or no kept gem has that id.
            return Gems == null ? null : Gems.Get(id);
        }

        public SceneObject GetActive(long id)
        {
            // A linear search of the active gems; null when none matches.
            return ActiveGems == null ? null : ActiveGems.Find(g => g.Id == id);
        }

        public double GetTroopsBonusAttack(SceneObjectType troopType)
        {
            // Zero when no active gem affects the type.
            return GetBonuses(troopType).Sum(b => b.AttackBonus);
        }

        /// <summary>
        /// The defence bonus against attackers of the given group; other groups give none.
        /// </summary>
        public double GetTroopsBonusDefence(SceneObjectType troopType, TroopsGroupId groupId)
        {
            return GetBonuses(troopType).Sum(b => GetDefence(b, groupId));
        }

        /// <summary>
        /// The mean of the defence bonuses against the four main groups.
        /// </summary>
        public double GetTroopsBonusDefenceAverage(SceneObjectType troopType)
        {
            // Each bonus adds the mean of its four group defences, and these means are summed;
            // e.g. defences 4, 8, 0 and 0 give 3.
            return GetBonuses(troopType).Sum(b => (b.DefenceInfantryBonus + b.DefenceArmouredBonus + b.DefenceArtilleryBonus + b.DefenceAerospaceBonus) / 4);
        }

        private IEnumerable<GemBonus> GetBonuses(SceneObjectType troopType)
        {
            // With no gem data the sequence is empty, so every bonus sum is zero.
            if (ActiveGems == null)
                return Enumerable.Empty<GemBonus>();
            // Evaluated lazily: a gem counts only if its type, its gem info and its affected type
            // list all exist and contain the troop type id, and a level with no level info or no
            // bonus is skipped.
            return ActiveGems
                .Where(g => g.Type != null && g.Type.GemInfo != null && g.Type.GemInfo.AffectedTypes != null && g.Type.GemInfo.AffectedTypes.Contains(troopType.Id))
                .Select(g => g.Type.GemInfo.GetLevelInfo(g.Level))
                .Where(l => l != null && l.Bonus != null)
                .Select(l => l.Bonus);
        }

        private static double GetDefence(GemBonus bonus, TroopsGroupId groupId)
        {
            switch (groupId)
            {
                case TroopsGroupId.Infantry:
                    return bonus.DefenceInfantryBonus;
                case TroopsGroupId.Armoured:
                    return bonus.DefenceArmouredBonus;
                case TroopsGroupId.Artillery:
                    return bonus.DefenceArtilleryBonus;
                case TroopsGroupId.Aerospace:
                    return bonus.DefenceAerospaceBonus;
                default:
                    return 0;
            }
        }
    }
}
