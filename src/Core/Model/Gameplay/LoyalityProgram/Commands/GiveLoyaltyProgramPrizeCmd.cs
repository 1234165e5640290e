/*
 * Claims loyalty-program prizes for a set of days and mirrors the grant in the local user model.
 * The constructor picks the static day entries that match the requested days and sends the day
 * list as input. Validate rejects days out of range, days the user has no pending prize for, and
 * entries without a prize. PreEdit clears each day's prize flag, merges all prizes into one
 * UserPrize and grants it through the shop, keeping the undo state. Edit swaps the locally granted
 * amounts for the values carried in Output, and Undo restores the flags and reverses the grant.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Core.Model.Common.Errors;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.LoyalityProgram.Data;
using Assets.Core.Model.Gameplay.Quests;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Gameplay.Units;
using Assets.Core.Model.Network.GameServer;
using Json;

namespace Assets.Core.Model.Gameplay.LoyalityProgram.Commands
{
    public class GiveLoyaltyProgramPrizeCmd : UserEditCmd<GiveLoyaltyProgramPrizeCmd.Input, GiveLoyaltyProgramPrizeCmd.Output>
    {
        public class Input
        {
            [Json("d")]
            public List<int> Days;
        }

        /// <summary>
        /// Values Edit applies after it removes the locally merged prize; a null member is not
        /// applied.
        /// </summary>
        public class Output
        {
            [Json("r")]
            public Resources Resources;

            [Json("u")]
            public Unit BunkerUnit;

            [Json("e")]
            public long Experience;

            [Json("s")]
            public int SkillPoints;

            [Json("b")]
            public Dictionary<int, int> UserBoughtItems;

            [Json("m")]
            public List<ResourceMiningBoost> MiningBoosts;
        }

        private readonly LoyalityProgramDay[] _loyalityProgramDays;
        private UserPrize _resultPrize;
        private RewardUndoState _rewardState;

        public GiveLoyaltyProgramPrizeCmd(List<int> days)
        {
            // Filtering static data by the requested list selects each matching entry once, even
            // if the input repeats a day; days with no static entry are simply absent.
            _loyalityProgramDays = StaticData.Current.LoyaltyProgramData.LoyalityProgramDays
                                 .Where(lpday => days.Contains(lpday.Day)).ToArray();
            Init("LoyalityProgramManager.GiveLoyalityProgramPrize", new Input { Days = days });
        }

        protected override void Validate(UserReadGuard user, Input input)
        {
            // Accepts days from 0 to MaxLoyalityProgramDay inclusive; DayWithPrize returns false
            // for day 0, so such a day fails the next check.
            if (input.Days.Any(day => day < 0) ||
                input.Days.Any(day => day > StaticData.Current.LoyaltyProgramData.MaxLoyalityProgramDay))
            {
                throw new ArgumentOutOfRangeException("input");
            }

            if (input.Days.Any(day => !user.LoyalityProgram.DayWithPrize(day)))
            {
                throw new ClientLogicException(ErrorCode.LoyalityProgram_NoPrizeForSuchDay, "There is no prize for such day");
            }

            // Checks the static entries chosen in the constructor, so the prize must exist in
            // static data and not only be flagged on the user.
            if (_loyalityProgramDays.Any(lpd => lpd.Prize == null))
            {
                throw new ClientLogicException(ErrorCode.LoyalityProgram_NoPrizeForSuchDay, "There is no prize for such day");
            }
        }

        protected override void PreEdit(UserEditGuard user, Input input)
        {
            foreach (LoyalityProgramDay lpd in _loyalityProgramDays)
            {
                user.LoyalityProgram.SetDayPrize(lpd.Day, false);
                // Prizes are folded into one UserPrize, starting from an empty one, so a single
                // GivePrize call and a single undo state cover every day; with no matching days it
                // stays null and nothing is granted.
                _resultPrize = (_resultPrize ?? new UserPrize()).Merge(lpd.Prize);
            }
            if (_resultPrize != null)
            {
                _rewardState = user.Shop.GivePrize(_resultPrize);
            }
        }

        protected override void Edit(UserEditGuard user, Input input, Output output)
        {
            if (output.BunkerUnit != null)
            {
                var unit = user.Units.FindInBunkerUnit();
                if (unit != null)
                {
                    unit.Update(user, output.BunkerUnit);
                }
                else
                {
                    user.Units.Add(output.BunkerUnit);
                }
            }
            // Removes the resources PreEdit granted before adding Output's, so Output.Resources
            // replaces the merged prize's resources.
            if (_resultPrize != null && _resultPrize.Resources != null)
            {
                user.Resources.Substract(_resultPrize.Resources);
            }
            if (output.Resources != null)
            {
                user.Resources.Add(output.Resources);
            }
            // Only the difference is applied: if the merged prize gave 3 points and Output reports
            // 5, Points rises by 2; equal values change nothing.
            var skillPoint = _resultPrize == null ? 0 : _resultPrize.SkillPoints;
            if (skillPoint != output.SkillPoints)
            {
                user.Skills.Points += output.SkillPoints - skillPoint;
            }

            // Same swap as for resources: items the merged prize granted are removed, then
            // Output's bought items are added.
            if (_resultPrize != null && _resultPrize.BlackMarketItems != null)
            {
                foreach (var it in _resultPrize.BlackMarketItems)
                {
                    user.BlackMarket.RemoveItems(it.Key, it.Value);
                }
            }
            if (output.UserBoughtItems != null)
            {
                foreach (var it in output.UserBoughtItems)
                {
                    user.BlackMarket.AddItems(it.Key, it.Value);
                }
            }
            if (output.MiningBoosts != null)
            {
                user.ConstructionData.ResourceMiningBoosts = output.MiningBoosts;
            }
        }

        /// <summary>
        /// Sets every selected day's flag back to true and reverses the grant; returns the undo
        /// state's LevelUp flag, or false when nothing was granted.
        /// </summary>
        protected override bool Undo(UserEditGuard user, Input input)
        {
            foreach (var lpd in _loyalityProgramDays)
            {
                user.LoyalityProgram.SetDayPrize(lpd.Day, true);
            }
            if (_rewardState != null && _resultPrize != null)
            {
                user.Shop.UndoGivePrize(_rewardState, _resultPrize);
                return _rewardState.LevelUp;
            }
            return false;
        }
    }
}
