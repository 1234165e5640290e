/*
 * Totals troop power (count, attack, defence and recon) over a dictionary that maps object type
 * ids to troop counts. GetPureTroopsPowerInfo uses the user's pure power per troop kind, while
 * GetTroopsPowerInfo uses attack, average-defender and recon power, with optional parameters for
 * each. Per type, unit power is multiplied by the count and summed through Add, and a strategy
 * support bonus can be added on top. Type ids with no static object type are skipped, and a null
 * or empty dictionary yields an all-zero result.
 */
using System.Collections.Generic;
using Assets.Core.Model.Common.Collections;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Gameplay.Units;

namespace Assets.Mobile.ViewModel.Base.Forms.TroopsInfo
{
    public class TroopsPowerInfo
    {
        /// <summary>
        /// Fields are totals for the whole group, not per-unit values.
        /// </summary>
        public long Count;
        public double Attack;
        public double Defence;
        public double Recon;

        public TroopsPowerInfo()
        {
        }

        public void Add(TroopsPowerInfo powerInfo)
        {
            // Ignoring null lets callers add the null returned for types without troop info or
            // support parameters, and it then adds nothing.
            if (powerInfo == null)
            {
                return;
            }
            Count += powerInfo.Count;
            Attack += powerInfo.Attack;
            Defence += powerInfo.Defence;
            Recon += powerInfo.Recon;
        }

        public static TroopsPowerInfo GetPureTroopsPowerInfo(UserReadGuard user, Dictionary<int, long> troops, bool isStrategyBonusIncluded)
        {
            var powerInf = new TroopsPowerInfo();
            // Skips the loop and returns zeros instead of failing when the dictionary is null or
            // empty.
            if(troops.IsNullOrEmpty())
            {
                return powerInf;
            }

            foreach (var pair in troops)
            {
                SceneObjectType objType = StaticData.GetObjectType(pair.Key);
                if (objType == null)
                    continue;

                var pureTroopPowerInfo = GetPureTroopPowerInfo(user, objType, pair.Value);
                powerInf.Add(pureTroopPowerInfo);
                if (isStrategyBonusIncluded)
                {
                    // The whole dictionary is passed along with this type's count because the
                    // support group is worked out from every troop present.
                    var strategyBonus = GetStrategyBonus(user, objType, troops, pair.Value);
                    powerInf.Add(strategyBonus);
                }
            }
            return powerInf;
        }

        public static TroopsPowerInfo GetTroopsPowerInfo(UserReadGuard user, Dictionary<int, long> troops, bool isStrategyBonusIncluded,
            TroopsPowerParams attackParams = null, TroopsPowerParams defParams = null, TroopsPowerParams reconParams = null)
        {
            var powerInf = new TroopsPowerInfo();
            if (troops.IsNullOrEmpty())
            {
                return powerInf;
            }

            foreach (var pair in troops)
            {
                SceneObjectType objType = StaticData.GetObjectType(pair.Key);
                if (objType == null)
                    continue;

                var troopPowerInfo = GetTroopPowerInfo(user, objType, pair.Value, attackParams, defParams, reconParams);
                powerInf.Add(troopPowerInfo);
                if (isStrategyBonusIncluded)
                {
                    var strategyBonus = GetStrategyBonus(user, objType, troops, pair.Value);
                    powerInf.Add(strategyBonus);
                }
            }
            return powerInf;
        }

        public static TroopsPowerInfo GetPureTroopPowerInfo(UserReadGuard user, SceneObjectType soType, long count)
        {
            if (soType == null || soType.TroopsInfo == null)
            {
                return null;
            }

            // Troops of the Recon kind get no attack, while defence and recon are read for every
            // kind.
            double attack = soType.TroopsInfo.KindId != TroopsKindId.Recon
                ? user.Troops.GetPureTroopPower(TroopsKindId.Attacking, soType)
                : 0;
            double defence = user.Troops.GetPureTroopPower(TroopsKindId.Defensive, soType);
            double recon = user.Troops.GetPureTroopPower(TroopsKindId.Recon, soType);
            // Unit power is scaled by count, e.g. 10 troops with a defence power of 3 add 30 to
            // Defence.
            return new TroopsPowerInfo()
            {
                Count = count,
                Attack = attack * count,
                Defence = defence * count,
                Recon = recon * count,
            };
        }

        public static TroopsPowerInfo GetTroopPowerInfo(UserReadGuard user, SceneObjectType soType, long count,
            TroopsPowerParams attackParams = null, TroopsPowerParams defParams = null, TroopsPowerParams reconParams = null)
        {
            if(soType == null || soType.TroopsInfo == null)
            {
                return null;
            }

            // A null params argument is forwarded unchanged to each power lookup.
            double attack = user.Troops.GetAttackPower(soType, attackParams);
            double defence = user.Troops.GetAverageDefenderPower(soType, defParams);
            double recon = user.Troops.GetReconPower(soType, reconParams);
            return new TroopsPowerInfo()
            {
                Count = count,
                Attack = attack * count,
                Defence = defence * count,
                Recon = recon * count,
            };
        }
        
        /// <summary>
        /// Returns a flat bonus for the given type, without multiplying by count, and returns null
        /// when the type has no support parameters.
        /// </summary>
        public static TroopsPowerInfo GetStrategyBonus(UserReadGuard user, SceneObjectType so, Dictionary<int, long> troopsByCount, long count)
        {
            if (so == null || so.TroopsInfo == null || so.TroopsInfo.SupportParameters == null)
            {
                return null;
            }

            var supportorsTroops = user.Troops.GetStrategyExistingSupportGroup(so, troopsByCount, count);
            double bonus = user.Troops.GetStrategyCurrentBonus(so, supportorsTroops);

            TroopsKindId troopsKind = so.TroopsInfo.KindId;

            // The bonus goes only into the field matching the troop's kind, and Count stays 0 so
            // that adding it does not change the troop total.
            return new TroopsPowerInfo()
            {
                Attack = troopsKind == TroopsKindId.Attacking ? bonus : 0,
                Defence = troopsKind == TroopsKindId.Defensive ? bonus : 0,
                Recon = troopsKind == TroopsKindId.Recon ? bonus : 0,
            };
        }
    }
}
