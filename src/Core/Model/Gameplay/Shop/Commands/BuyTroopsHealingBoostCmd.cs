/*
 * Boosts healing of wounded troops to completion and returns them to the army. A healing can be
 * given by id, resolved once at construction, or by a UserRef with an optional black-market item.
 * Validate requires the healing feature, a healing with both times set, and enough resources.
 * PreEdit saves the times, ends or shortens the healing, removes it from the healing list and adds
 * its troops. Undo restores the times, puts the healing back and removes those troops.
 */
using Assets.Core.Model.Common.Errors;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Troops;
using System;
using System.Linq;

namespace Assets.Core.Model.Gameplay.Shop.Commands
{
    public class BuyTroopsHealingBoostCmd : BuyBoostCmd
    {
        DateTime _prevStartTime;
        DateTime _prevFinishTime;

        UserRef<TroopsHealing> _healingRef;

        /// <summary>
        /// The id constructor passes no black-market item id.
        /// </summary>
        public BuyTroopsHealingBoostCmd(long healingId)
            : this(GetHealingUserRef(healingId))
        {
        }

        public BuyTroopsHealingBoostCmd(UserRef<TroopsHealing> healing, int? blackMarketItemId = null)
            : base(blackMarketItemId)
        {
            _healingRef = healing;
        }

        /// <summary>
        /// Looks the healing up in the current user's list and throws ArgumentException when no
        /// entry has that id.
        /// </summary>
        private static UserRef<TroopsHealing> GetHealingUserRef(long healingId)
        {
            using (var user = AppModel.ReadUserOrUseCurrent())
            {
                var healing = user.Troops.Healing.FirstOrDefault(i => i.Id == healingId);
                if (healing == null)
                {
                    throw new ArgumentException("Healing troops not found");
                }
                return new UserRef<TroopsHealing>(user, healing);
            }
        }

        protected override void FillInput(UserReadGuard user, BuyBoostCmd.Input input)
        {
            TroopsHealing healing = _healingRef.Get(user);
            input.ObjectId = healing.Id;
            input.TypeId = BoostTypeId.InstantHospital;
        }

        protected override void Validate(UserReadGuard user, BuyBoostCmd.Input input)
        {
            base.Validate(user, input);

            if (!AppModel.Settings.Features.Hospital.HealingEnabled)
            {
                throw new ClientLogicException(ErrorCode.Resurrection_Disabled,
                    "Healing functionality is disabled");
            }

            var healing = _healingRef.Get(user);
            if (!healing.ConstructionInfo.ConstructionStartTime.HasValue
                || !healing.ConstructionInfo.ConstructionFinishTime.HasValue)
            {
                throw new ClientLogicException(ErrorCode.Resurrection_HealingTroopsNotFound,
                    "Healing is not in progress");
            }

            // Resources are checked here even when a black-market item is used, unlike the skill
            // boost.
            if (!user.Resources.IsEnough(input.Price))
            {
                throw new ClientLogicException(ErrorCode.Generic_NotEnoughResources, "Not enough resources");
            }
        }

        protected override void PreEdit(UserEditGuard user, BuyBoostCmd.Input input)
        {
            TroopsHealing healing = _healingRef.Get(user);

            _prevStartTime = healing.ConstructionInfo.ConstructionStartTime.Value;
            _prevFinishTime = healing.ConstructionInfo.ConstructionFinishTime.Value;

            if (!input.BlackMarketItemId.HasValue)
            {
                healing.ConstructionInfo.ConstructionFinishTime = user.Normalization.Time;
            }
            else
            {
                // Example: with 600 seconds left and an item worth 900, the shifted finish is
                // before now, so healing ends now. With 1200 seconds left it ends 300 seconds from
                // now and the start moves back 900 seconds.
                var finishTime = _prevFinishTime.AddSeconds(-Item.BoostData.TimeSeconds);
                if (finishTime <= user.Normalization.Time)
                {
                    healing.ConstructionInfo.ConstructionFinishTime = user.Normalization.Time;
                }
                else
                {
                    healing.ConstructionInfo.ConstructionFinishTime = finishTime;
                    healing.ConstructionInfo.ConstructionStartTime = _prevStartTime.AddSeconds(-Item.BoostData.TimeSeconds);
                }
            }


            // The healing leaves the list and its troops are added even when the item only
            // shortened the time.
            healing.ConstructionInfo.InstantFinish = true;
            user.Troops.Healing.Remove(healing);
            user.Troops.AddTroops(healing.Troops, AppModel.Settings.Features.HideTroopsToBunker);

            base.PreEdit(user, input);
        }

        protected override bool Undo(UserEditGuard user, BuyBoostCmd.Input input)
        {
            TroopsHealing healing = _healingRef.Get(user);

            healing.ConstructionInfo.ConstructionStartTime = _prevStartTime;
            healing.ConstructionInfo.ConstructionFinishTime = _prevFinishTime;
            // Undo clears InstantFinish and moves the troops back from the army into the healing
            // list.
            healing.ConstructionInfo.InstantFinish = false;
            user.Troops.Healing.Add(healing);
            user.Troops.RemoveTroops(healing.Troops, AppModel.Settings.Features.HideTroopsToBunker);

            return base.Undo(user, input);
        }
    }
}
