/*
 * Turns the troops bonus data of an external building level into four integer view properties, one
 * per troops group. Set folds the speed, attack and defence bonus tables into one value per group
 * and pushes the results into the properties, while Clear zeroes them all. The properties are the
 * only state and are overwritten on each Set that gets past its checks.
 */
using System.Collections.Generic;
using Assets.Core.Dependencies.Logging;
using Assets.Core.Model.Common.Collections;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Core.Model.Gameplay.ExternalSlots.ExternalBuildings;
using Assets.Core.Model.Gameplay.Troops;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;

namespace Assets.Mobile.ViewModel.Military.Controls.ExternalBuildings
{
    public class ExternalBuildingTroopsBonusesContext : SimpleContext
    {
        #region Fields

        /// <summary>
        /// Filled by Set and zeroed by Clear; a group with no entry in the level info ends up as
        /// zero.
        /// </summary>
        public readonly 
            IntProperty LightInfantryBonus = new IntProperty();
        public readonly
            IntProperty MechanizedInfantryBonus = new IntProperty();
        public readonly
            IntProperty ArmouredBonus = new IntProperty();
        public readonly
            IntProperty AviationBonus = new IntProperty();

        #endregion

        #region Private

        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType); 

        #endregion

        public void Set(ExternalBuildingLevelInfo info)
        {
            // With no bonus data the method logs and returns without touching the properties, so
            // values from an earlier Set stay shown.
            if (info.TroopsBonus == null)
            {
                Log.Error("External building has no troops bonus!");
                return;
            }

            // Keys are troops group ids; each value is the first bonus seen for that group and is
            // never overwritten later.
            Dictionary<int, int> bonuses = new Dictionary<int, int>();

            int groupId;
            // Order matters: speed is read first, then attack, then defence, so a speed bonus wins
            // for its group. Example: speed gives an infantry type 10 and attack another infantry
            // type 20, and the group keeps 10.
            if (info.TroopsBonus.SpeedBonus != null)
            {
                foreach (var pair in info.TroopsBonus.SpeedBonus)
                {
                    // Each troop type is mapped to its group, so several types in one table
                    // collapse onto one entry and only the first enumerated keeps its value.
                    groupId = (int)((TroopsTypeId)pair.Key).GetGroupId().ToRegular();
                    if (!bonuses.ContainsKey(groupId))
                    {
                        bonuses.Add(groupId, pair.Value);
                    }
                }
            }

            if (info.TroopsBonus.AttackBonus != null)
            {
                foreach (var pair in info.TroopsBonus.AttackBonus)
                {
                    groupId = (int)((TroopsTypeId)pair.Key).GetGroupId().ToRegular();
                    if (!bonuses.ContainsKey(groupId))
                    {
                        bonuses.Add(groupId, pair.Value);
                    }
                }
            }

            if (info.TroopsBonus.DefenceBonus != null)
            {
                foreach (var pair in info.TroopsBonus.DefenceBonus)
                {
                    groupId = (int)((TroopsTypeId)pair.Key).GetGroupId().ToRegular();
                    if (!bonuses.ContainsKey(groupId))
                    {
                        bonuses.Add(groupId, pair.Value);
                    }
                }
            }

            // Reached when all three tables are null or empty; the properties stay as they were.
            if (bonuses.IsNullOrEmpty())
            {
                Log.Error("Level info has no army bonus!");
                return;
            }

            int lightInfantry = 0;
            int mechaniced = 0;
            int armoured = 0;
            int aviation = 0;

            foreach (var pair in bonuses)
            {
                switch ((TroopsGroupId)pair.Key)
                {
                    case TroopsGroupId.Infantry:
                        lightInfantry = pair.Value;
                        break;
                    case TroopsGroupId.Armoured:
                        mechaniced = pair.Value;
                        break;
                    case TroopsGroupId.Artillery:
                        armoured = pair.Value;
                        break;
                    case TroopsGroupId.Aerospace:
                        aviation = pair.Value;
                        break;
                    // An unknown group id is logged and assigned to no property.
                    default:
                        Log.Error("Wrong troops group id");
                        break;
                }
            }

            LightInfantryBonus.Set(lightInfantry);
            MechanizedInfantryBonus.Set(mechaniced);
            ArmouredBonus.Set(armoured);
            AviationBonus.Set(aviation);
        }

        public void Clear()
        {
            LightInfantryBonus.Set(0);
            MechanizedInfantryBonus.Set(0);
            ArmouredBonus.Set(0);
            AviationBonus.Set(0);
        }
    }
}
