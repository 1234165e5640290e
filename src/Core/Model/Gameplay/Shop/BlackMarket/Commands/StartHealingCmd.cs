/*
 * Starts healing troops taken from the free losses, either at once or through a queue. Validate
 * checks the feature flag, the requested counts, the price and, for queued healing, the queue's
 * count and time limits. It stores the price in _price for PreEdit and Undo. PreEdit charges the
 * price, then either adds the troops directly or adds and starts a healing entry, and finally
 * removes the troops from the free losses after taking a snapshot. Edit updates the started
 * healing from the Output, and Undo reverses each step using the saved fields.
 */
using System;
using System.Collections.Generic;
using Assets.Core.Model.Common.Errors;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Troops;
using Assets.Core.Model.Network.GameServer;
using Json;

namespace Assets.Core.Model.Gameplay.Shop.BlackMarket.Commands
{
    public class StartHealingCmd : HospitalCmd<StartHealingCmd.Input, StartHealingCmd.Output>
    {
        TroopsHealing _added;
        TroopsHealing _started;
        List<TroopsLosses> _prevLosses;

        Resources _price;

        public StartHealingCmd(Troops.Troops troops, bool instant = false)
        {
            Init("StartHealing", new Input {
                    Troops = troops,
                    Instant = instant,
            });
        }

        protected override void Validate(UserReadGuard user, Input input)
        {
            if (!AppModel.Settings.Features.Hospital.HealingEnabled)
                throw new ClientLogicException("Feature disabled");

            Troops.Troops freeTroops = user.Troops.FreeLossesTroops;
            foreach (var pair in input.Troops.CountByType)
            {
                long count;
                // A type that is missing from the free losses, or asked for in a larger number
                // than is held, fails. Example: requesting 12 of a type when 10 are free is
                // rejected.
                if (!freeTroops.CountByType.TryGetValue(pair.Key, out count) || pair.Value > count)
                    throw new ClientLogicException(ErrorCode.Resurrection_WrongTroopsPassed, "Wrong troops count passed");
            }

            // The price comes from the shop and depends on whether healing is instant.
            _price = user.Shop.GetHealingPrice(input.Troops, input.Instant);

            if (!user.Resources.IsEnough(_price))
                throw new ClientLogicException(ErrorCode.Generic_NotEnoughResources, "Not enought resources");

            if (!input.Instant)
            {
                // Uses >=, so with a maximum of 3 the queue rejects a fourth entry once three
                // exist.
                if (user.Troops.Healing != null && user.Troops.Healing.Count >= AppModel.Settings.Features.Hospital.MaxHealingQueueSize)
                    throw new ClientLogicException(ErrorCode.Resurrection_HealingQueueLimitReached, "Healing queue limit reached (count)");

                TimeSpan healingTimeEnd = new TimeSpan();
                // Adds up the remaining time of each queued entry. An entry with a finish time
                // counts its finish time minus DateTime.UtcNow. Any other entry counts its full
                // healing time.
                if (user.Troops.Healing != null)
                    foreach (TroopsHealing h in user.Troops.Healing)
                        healingTimeEnd += h.ConstructionInfo != null && h.ConstructionInfo.ConstructionFinishTime != null ? h.ConstructionInfo.ConstructionFinishTime.Value - DateTime.UtcNow : user.Troops.GetHealingTime(h.Troops);


                TimeSpan queueSize = user.Technologies.GetHospitalHealingQueueLimit();
                TimeSpan resTime = user.Troops.GetHealingTime(input.Troops);

                // Example: 2h remaining in the queue plus 1h for the new troops is 3h, which
                // exceeds a 2h30m limit from technologies and is rejected.
                if (healingTimeEnd + resTime > queueSize)
                    throw new ClientLogicException(ErrorCode.Resurrection_HealingQueueLimitReached, "Healing queue limit reached (time)");
            }
        }

        protected override void PreEdit(UserEditGuard user, Input input)
        {
            user.Resources.Substract(_price);

            if (input.Instant)
            {
                user.Troops.AddTroops(input.Troops, AppModel.Settings.Features.HideTroopsToBunker);
            }
            else
            {
                // _added and _started are kept for Undo. _started may be null.
                _added = user.Troops.AddHealing(input.Troops);
                _started = user.Troops.StartHealing();
            }

            // The snapshot is taken before RemoveLosses changes the list, so that Undo can put the
            // whole list back.
            _prevLosses = Copy(user.Troops.FreeLosses);
            RemoveLosses(user, user.Troops.FreeLosses, input.Troops);

            // RemoveLosses has already queued this event, so it is queued a second time here.
            user.Troops.OnLossesChanged.Enqueue();
        }

        protected override void Edit(UserEditGuard user, Input input, Output output)
        {
            if (_started != null)
                _started.Update(user, output.StartedHealing);
        }

        protected override bool Undo(UserEditGuard user, Input input)
        {
            user.Resources.Add(_price);

            if (input.Instant)
            {
                user.Troops.RemoveTroops(input.Troops, AppModel.Settings.Features.HideTroopsToBunker);
            }
            else
            {
                user.Troops.UndoAddHealing(_added);

                if (_started != null)
                    user.Troops.UndoStartHealing(_started);
            }

            // Undo restores the snapshot instead of adding the counts back.
            user.Troops.FreeLosses = _prevLosses;
            user.Troops.OnLossesChanged.Enqueue();

            return false;
        }

        public class Input
        {
            [Json("t")]
            public Troops.Troops Troops;

            [Json("i")]
            public bool Instant;
        }

        public class Output
        {
            [Json("t")]
            public TroopsHealing StartedHealing;
        }
    }
}
