/*
 * Activates the dragon's selected abilities as a user command with a local prediction. Validate
 * checks the VIP and total active limits and that no activation is still running. It also checks
 * that dragon resources cover the price, which it stores. PreEdit resets and enforces the daily
 * count, sets the new finish time and deducts the price. It also applies the instant troop and
 * resource bonuses read from static level data, and saves the previous values. Edit swaps the
 * predicted bonuses for the server's Output and merges the returned effects. Undo restores the
 * saved state from the fields that Validate and PreEdit set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Core.Model.Common.Errors;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Dragon.Data;
using Assets.Core.Model.Gameplay.Effects;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Gameplay.Troops;
using Assets.Core.Model.Network.GameServer;
using Json;

namespace Assets.Core.Model.Gameplay.Dragon.Commands
{
    public class ActivateAbilitiesCmd : UserEditCmd<ActivateAbilitiesCmd.Output>
    {
        /// <summary>
        /// Computed in Validate, deducted in PreEdit and given back in Undo.
        /// </summary>
        private DragonResources _price;

        /// <summary>
        /// Predicted instant bonuses summed in PreEdit. They are subtracted again in Edit, which
        /// then adds the server values, and in Undo.
        /// </summary>
        private Troops.Troops _addedTroops;
        private Resources _addedResources;

        /// <summary>
        /// Values captured at the start of PreEdit so that Undo can restore them.
        /// </summary>
        private int _prevActivationCount;
        private DateTime? _prevFinishTime;

        public ActivateAbilitiesCmd()
        {
            Init("Dragon.ActivateAbilities");
        }

        protected override void Validate(UserReadGuard user)
        {
            IEnumerable<int> abilities = user.Dragon.SelectedAbilities;

            // Counts the selected ids that static data marks as VIP. This limit applies whether or
            // not ActiveAbilitiesLimitEnabled is set.
            if (abilities.Count(IsVipAbility) > AppModel.Settings.Features.Dragon.MaxActiveVipAbilitiesCount)
            {
                throw new ClientLogicException(ErrorCode.DragonActication_ActiveVipAbilitiesLimitReached,
                    "Active vip abilities limit reached");
            }

            if (AppModel.Settings.Features.Dragon.ActiveAbilitiesLimitEnabled &&
                abilities.Count() > user.Dragon.MaxActiveAbilitites)
            {
                throw new ClientLogicException(ErrorCode.DragonActication_ActiveAbilitiesLimitReached,
                    "Active abilities limit reached");
            }

            DateTime? activationEndTime = user.Dragon.ActivationFinishTime;
            // Blocks activation only while the finish time is strictly after normalization time; a
            // finish time equal to it is allowed.
            if (activationEndTime.HasValue && (activationEndTime.Value > user.Normalization.Time))
            {
                throw new ClientLogicException(ErrorCode.DragonActication_AlreadyActivated,
                    "User can not activate abilities while ability expiration time did not pass");
            }

            // The price of the whole selection is computed once here and reused by PreEdit and
            // Undo.
            _price = user.Dragon.GetActivationPrice(abilities);
            if (!user.Dragon.IsEnough(_price))
            {
                throw new ClientLogicException(ErrorCode.DragonActication_NotEnoughResources,
                    "Not enough resources to activate dragon ability");
            }
        }

        protected override void PreEdit(UserEditGuard user)
        {
            _prevActivationCount = user.Dragon.TodayActivationCount;
            _prevFinishTime = user.Dragon.ActivationFinishTime;

            TimeSpan abilityExpirationTime = TimeSpan.FromHours(AppModel.Settings.Features.Dragon.AbilityExpirationTimeInHours);

            if (user.Dragon.ActivationFinishTime.HasValue)
            {
                // The finish time minus the expiration period is when the previous activation
                // started. If that start is before midnight of the normalization date, the daily
                // count resets. Example: with 24 hours, a previous finish at day 2, 10:00 means a
                // start at day 1, 10:00. At day 2, 15:00 that is before day 2, 00:00, so the count
                // becomes 0. The count was saved first, so Undo restores the value from before the
                // reset.
                DateTime prevFinish = user.Dragon.ActivationFinishTime.Value - abilityExpirationTime;
                if (prevFinish < user.Normalization.Time.Date)
                {
                    user.Dragon.TodayActivationCount = 0;
                }
            }

            // This check runs here, not in Validate, because it depends on the reset just above.
            if (user.Dragon.TodayActivationCount >= AppModel.Settings.Features.Dragon.MaxActivationPerDay)
            {
                throw new ClientLogicException(
                    ErrorCode.DragonActication_ActivationPerDayLimitReached,
                    string.Format("User can not activate ability more than {0} times per day",
                        AppModel.Settings.Features.Dragon.MaxActivationPerDay));
            }

            // The new activation ends at normalization time plus the expiration period; the daily
            // count rises by one.
            DateTime time = user.Normalization.Time.Add(abilityExpirationTime);
            user.Dragon.ActivationFinishTime = time;
            user.Dragon.TodayActivationCount++;

            user.Dragon.SubstractResources(_price);

            _addedTroops = new Troops.Troops();
            _addedResources = new Resources();

            // Only abilities listed in SelectedAbilitiesLevelById are applied, and each such entry
            // is set to the ability's current level.
            foreach (var ability in user.Dragon.Abilities)
            {
                if (!user.Dragon.SelectedAbilitiesLevelById.ContainsKey(ability.TypeId))
                    continue;

                // Save for prev state
                user.Dragon.SelectedAbilitiesLevelById[ability.TypeId] = ability.ConstructionInfo.Level;

                AbilityType abilityType = ability.AbilityType;
                int level = ability.ConstructionInfo.Level;

                // LevelInfos is zero-based, so level 1 reads the first entry.
                AbilityTypeLevelInfo levelInfo = abilityType.LevelInfos[level - 1];
                AbilityBonus bonus = levelInfo.Bonus;

                AbilityEffectTypeId effectTypeId = abilityType.EffectTypeId;
                // Each ability adds troops, resources or neither, depending on its effect type.
                Bonuses bonuses = GetInstantBonuses(effectTypeId, bonus);

                if (bonuses.Resources != null)
                {                
                    _addedResources.Add(bonuses.Resources);
                }

                if (bonuses.Troops != null)
                {
                    _addedTroops.AddTroops(bonuses.Troops);
                }               
            }
            // The summed bonuses are applied once after the loop. The same objects are later
            // subtracted in Edit and Undo, so they must not change in between.
            AddInstantBonueses(user, _addedResources, _addedTroops);
            
            // Nullable comparison, so the expiry notification is also scheduled when there was no
            // previous finish time.
            if (_prevFinishTime != time)
            {
                // Schedule local notification
                AppModel.LocalNotifications.ScheduleDragonExpired(time);
            }
            user.Dragon.OnChanged.Enqueue();
        }

        protected override void Edit(UserEditGuard user, Output output)
        {
            // Removing the prediction before adding the server amounts leaves the user with
            // exactly what the server reported. Null parts of the output are skipped.
            RemoveInstantBonuses(user, _addedResources, _addedTroops);
            
            AddInstantBonueses(user, output.Resources, output.Troops);

            // Each returned effect is merged into the user's effects, and an active one also gets
            // an expiry notification.
            foreach (EffectItem effectItem in output.Effects)
            {
                user.Effect.AddOrMergeEffect(effectItem);
                ScheduleEffectExpirationNotification(effectItem);
            }

            AppModel.UserNotes.Update(user.Id, user.Effect.EffectItems);

            // Acceleration and refresh timers are recomputed at normalization time after the
            // merge, so they see the new effect set.
            DateTime time = user.Normalization.Time;
            user.ConstructionData.UpdateAcceleration(user, time);
            user.ResourcesConversion.UpdateJobsAcceleration(time);
            user.Dragon.UpdateAbilitiesAcceleration(time);
            user.Dragon.UpdateHitsRefreshTime(time);

            user.Effect.OnEffectsChanged.Enqueue();
        }

        protected override bool Undo(UserEditGuard user)
        {
            // Restores the counters, the finish time, the price and the predicted bonuses. The
            // expiry notification is moved back to the previous finish time, or cancelled if there
            // was none.
            user.Dragon.TodayActivationCount = _prevActivationCount;
            user.Dragon.ActivationFinishTime = _prevFinishTime;

            user.Dragon.AddResources(_price);

            RemoveInstantBonuses(user, _addedResources, _addedTroops);

            if (_prevFinishTime != null)            
            {
                AppModel.LocalNotifications.ScheduleDragonExpired(_prevFinishTime.Value);
            }
            else
            {
                AppModel.LocalNotifications.CancelDragonExpired();
            }

            user.Dragon.OnChanged.Enqueue();
            return false;
        }

        private static bool IsVipAbility(int abilityId)
        {
            AbilityType abilityType = StaticData.Current.DragonAbilitiesData.GetAbilityType(abilityId);
            return abilityType.GroupId == AbilityGroupId.Vip;
        }

        /// <summary>
        /// Null parts are skipped. Troops are added under the HideTroopsToBunker setting.
        /// </summary>
        private static void AddInstantBonueses(UserEditGuard user, Resources resources, Troops.Troops troops)
        {
            if(resources != null)
                user.Resources.Add(resources);
            if(troops != null)
                user.Troops.AddTroops(troops, AppModel.Settings.Features.HideTroopsToBunker);
        }

        private static void RemoveInstantBonuses(UserEditGuard user, Resources resources, Troops.Troops troops)
        {
            if (resources != null)
                user.Resources.Substract(resources);
            if(troops != null)
                user.Troops.RemoveTroops(troops, AppModel.Settings.Features.HideTroopsToBunker);
        }

        /// <summary>
        /// TroopsInstantly yields a copy of the bonus troops, and the three instant resource types
        /// yield resources. Any other effect type yields both as null.
        /// </summary>
        private static Bonuses GetInstantBonuses(AbilityEffectTypeId effectTypeId, AbilityBonus bonus)
        {
            Troops.Troops troops = null;
            Resources resources = null;

            if (effectTypeId == AbilityEffectTypeId.TroopsInstantly)
            {
                troops = GetInstantTroopsBonuses(bonus.Troops);
            }

            if (effectTypeId == AbilityEffectTypeId.MoneyInstantly
                || effectTypeId == AbilityEffectTypeId.TitaniteInstantly
                || effectTypeId == AbilityEffectTypeId.UraniumInstantly)
            {
                resources = GetInstantResourcesBonuses(effectTypeId, bonus.EffectValue);
            }

            return new Bonuses(troops, resources);
        }

        /// <summary>
        /// Copies each type's count into a new Troops, so the static bonus object is not the one
        /// that gets summed.
        /// </summary>
        private static Troops.Troops GetInstantTroopsBonuses(Troops.Troops bonusTroops)
        {

            var troops = new Troops.Troops();
            foreach (var keyValuePair in bonusTroops.CountByType)
            {
                troops.AddTroops(keyValuePair.Key, keyValuePair.Value);
            }
            return troops;
        }

        /// <summary>
        /// Only the field matching the effect type receives effectValue, and gold is always 0.
        /// Example: MoneyInstantly with 500 gives money 500.
        /// </summary>
        private static Resources GetInstantResourcesBonuses(AbilityEffectTypeId effectTypeId, double effectValue)
        {
            return new Resources
            (
                goldMoney: 0,
                money: effectTypeId == AbilityEffectTypeId.MoneyInstantly ? effectValue : 0,
                uranium: effectTypeId == AbilityEffectTypeId.UraniumInstantly ? effectValue : 0,
                titanite: effectTypeId == AbilityEffectTypeId.TitaniteInstantly ? effectValue : 0
            );
        }
        
        /// <summary>
        /// Only effects in the Active state get a notification, timed for ActiveState.Until.
        /// </summary>
        private void ScheduleEffectExpirationNotification(EffectItem effect)
        {
            if (effect.ActiveState == null || effect.ActiveState.StateOrderId != StateEffectOrderId.Active) 
                return;

            AppModel.LocalNotifications.ScheduleEffectExpiringNotification((int)effect.TypeId, effect.ActiveState.Until);
        }

        /// <summary>
        /// Server reply under the JSON keys s, t and r. Null Troops or Resources are not applied.
        /// </summary>
        public class Output
        {
            [JsonAttribute("s")]
            public List<EffectItem> Effects;

            [JsonAttribute("t")]
            public Troops.Troops Troops;

            [JsonAttribute("r")]
            public Resources Resources;
        }

        /// <summary>
        /// Pair of instant bonuses from one ability; either member may be null.
        /// </summary>
        private struct Bonuses
        {
            public readonly Troops.Troops Troops;
            public readonly Resources Resources;

            public Bonuses(Troops.Troops troops, Resources resources)
            {
                Troops = troops;
                Resources = resources;
            }
        }
    }
}
