/*
 * Shortens or finishes the running instant-ability timer of a dragon ability, paid with resources
 * or with a black market boost item. FillInput marks the purchase as an instant dragon ability
 * keyed by the ability's TypeId. Validate adds feature-flag and in-progress checks to the base
 * checks. PreEdit rewrites the timer and then hands off to the base, which takes the payment and
 * refreshes derived state. PreEdit captures the previous start and finish times and Undo restores
 * them, so both must run on the same command instance.
 */
using System;
using Assets.Core.Model.Common.Errors;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Dragon.Data;
using Assets.Core.Model.Gameplay.Shop.BlackMarket.Data;
using Assets.Core.Model.Gameplay.Static;

namespace Assets.Core.Model.Gameplay.Shop.Commands
{
    public class BuyAbilityBoostCmd: BuyBoostCmd
    {
        /// <summary>
        /// PreEdit saves these timer values before changing anything, and Undo writes them back.
        /// </summary>
        private DateTime _prevStartTime;
        private DateTime _prevFinishTime;

        private readonly UserRef<Ability> _abilityRef;

        public BuyAbilityBoostCmd(UserRef<Ability> ability, int? blackMarketItemId = null)
            : base(blackMarketItemId)
        {
            _abilityRef = ability;
        }

        protected override void FillInput(UserReadGuard user, Input input)
        {
            var ability = _abilityRef.Get(user);
            input.ObjectId = ability.TypeId;
            input.TypeId = BoostTypeId.InstantDragonAbility;
        }

        protected override void Validate(UserReadGuard user, Input input)
        {
            // The base call runs FillInput and sets either input.Price or Item, which the checks
            // below and PreEdit rely on.
            base.Validate(user, input);

            if (!AppModel.Settings.Features.Dragon.Enabled)
            {
                throw new ClientLogicException(ErrorCode.Dragon_Disabled,
                    "Dragon functionality is disabled");
            }

            if (!AppModel.Settings.Features.Dragon.AbilityInstantEnabled)
            {
                throw new ClientLogicException(ErrorCode.Dragon_Disabled,
                    "Instant ability disabled");
            }

            var ability = _abilityRef.Get(user);

            // Both times must be set because PreEdit reads them with .Value.
            if (ability.ConstructionInfo.ConstructionStartTime == null
                || ability.ConstructionInfo.ConstructionFinishTime == null)
            {
                throw new ClientLogicException(ErrorCode.DragonAbility_AbilityInstantIsNotInProgress,
                    "Ability instant is not in progress");
            }

            // Only a resource purchase has a price; a black market purchase is paid by the item
            // itself.
            if (input.BlackMarketItemId == null && !user.Resources.IsEnough(input.Price))
            {
                throw new ClientLogicException(ErrorCode.Generic_NotEnoughResources, "Not enough resources");
            }
        }

        protected override void PreEdit(UserEditGuard user, Input input)
        {
            var ability = _abilityRef.Get(user);
            _prevStartTime = ability.ConstructionInfo.ConstructionStartTime.Value;
            _prevFinishTime = ability.ConstructionInfo.ConstructionFinishTime.Value;
            
            // Paying with resources always completes the ability at the normalized current time.
            if (!input.BlackMarketItemId.HasValue)
            {
                ability.ConstructionInfo.ConstructionFinishTime = user.Normalization.Time;
                CancelLocalNotification(ability);
            }
            else
            {                
                // The boost moves the finish earlier by its duration. For example, a finish 3600 s
                // after now with a 1800 s boost gives a finish 1800 s after now, while a 7200 s
                // boost lands before now and takes the complete-now branch.
                var newFinishTime = _prevFinishTime.AddSeconds(-Item.BoostData.TimeSeconds);

                if (newFinishTime <= user.Normalization.Time) // complete now
                {
                    ability.ConstructionInfo.ConstructionFinishTime = user.Normalization.Time;
                    CancelLocalNotification(ability);
                }
                else
                {
                    ability.ConstructionInfo.ConstructionFinishTime = newFinishTime;
                    // The start moves by the same amount so the total duration stays the same, and
                    // a notification is scheduled for the new finish.
                    ability.ConstructionInfo.ConstructionStartTime = _prevStartTime.AddSeconds(-Item.BoostData.TimeSeconds);
                    ScheduleLocalNotification(ability);
                }
            }

            // Set on every path, including a partial black market boost.
            ability.ConstructionInfo.InstantFinish = true;
            
            // Runs after the timer edit so the base refreshes of construction, workers and buying
            // see the new times.
            base.PreEdit(user, input);
        }

        protected override bool Undo(UserEditGuard user, Input input)
        {
            var ability = _abilityRef.Get(user);
            ability.ConstructionInfo.ConstructionStartTime = _prevStartTime;
            ability.ConstructionInfo.ConstructionFinishTime = _prevFinishTime;
            ability.ConstructionInfo.InstantFinish = false;
            // Undo cancels the ability notification and does not schedule one for the restored
            // finish time.
            CancelLocalNotification(ability);
            return base.Undo(user, input);
        }

        private void ScheduleLocalNotification(Ability ability)
        {
            DateTime val;

            var consConsFinishTime = ability.ConstructionInfo.ConstructionFinishTime;
            if (consConsFinishTime == null)
            {
                return;
            }

            // The null check above guarantees this cast succeeds.
            val = (DateTime) ability.ConstructionInfo.ConstructionFinishTime;

            AppModel.LocalNotifications.ScheduleAbility(ability.TypeId, val);
        }

        private void CancelLocalNotification(Ability ability)
        {
            AppModel.LocalNotifications.CancelAbility(ability.TypeId);
        }
    }
}
