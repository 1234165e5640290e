/*
 * Supplies the normalization step that reports a dragon ability whose improvement has finished by
 * a given time. GetNextEvent returns an NEventAbilityFinished carrying the ability and its finish
 * time. It returns null when the dragon feature is off, the dragon has no data, or no ability
 * qualifies. One lazily created shared instance is exposed through Instance.
 */
using System;
using Assets.Core.Model.Gameplay.Dragon.Data;
using Assets.Core.Model.Gameplay.Normalization;
using Assets.Core.Model.Gameplay.Users.Data;

namespace Assets.Core.Model.Gameplay.Dragon
{
    public class AbilityNormalizable : INormalizable
    {
        private static AbilityNormalizable _instance;

        public AbilityNormalizable()
        {
        }

        private static readonly object SyncObj = new object();

        /// <summary>
        /// Created on first access. The second null check inside the lock keeps a caller that
        /// waited on the lock from creating another instance.
        /// </summary>
        public static AbilityNormalizable Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (SyncObj)
                    {
                        if (_instance == null)
                        {
                            _instance = new AbilityNormalizable();
                        }
                    }
                }
                return _instance;
            }
        }

        public INEvent GetNextEvent(UserEditGuard user, DateTime time)
        {
            if (!AppModel.Settings.Features.Dragon.Enabled || !user.Dragon.HasData)
                return null;

            var ability = GetNextFinishedAbility(user, ref time);
            return ability != null ? new NEventAbilityFinished(ability, time) : null;
        }

        /// <summary>
        /// The time is passed by ref and is overwritten by each match, so later abilities are
        /// compared with the previous match's finish time instead of the original bound; the last
        /// match and its time are returned. For example, with a bound of 12:00 and abilities
        /// finishing at 11:00 then 10:00, both match and the result is the second ability at 10:00.
        /// With the order 10:00 then 11:00, the second is skipped and the result is the first at
        /// 10:00.
        /// </summary>
        private Ability GetNextFinishedAbility(UserEditGuard user, ref DateTime time)
        {
            Ability result = null;
            foreach (var ability in user.Dragon.Abilities)
            {
                DateTime? abilityFinishTime = ability.ConstructionInfo.ConstructionFinishTime;
                if (!abilityFinishTime.HasValue || (abilityFinishTime.HasValue && abilityFinishTime.Value > time))
                    continue;
                result = ability;
                time = abilityFinishTime.Value;
            }
            return result;
        }
    }
}
