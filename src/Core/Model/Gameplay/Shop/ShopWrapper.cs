/*
 * Grants a UserPrize to the user and takes it back again, on top of the read-only shop view it
 * extends. GivePrize adds each non-empty part of the prize (resources, drawing parts, troops,
 * experience, skill points, VIP points, black-market items). It returns a RewardUndoState holding
 * what cannot be recomputed from the prize alone. UndoGivePrize needs that same state together
 * with the same prize to reverse each part.
 */
using System.Collections.Generic;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Quests;
using Assets.Core.Model.Gameplay.Technologies;
using Assets.Core.Model.Gameplay.Users;

namespace Assets.Core.Model.Gameplay.Shop
{
    public class ShopWrapper : ShopWrapperReadOnly
    {
        public ShopWrapper(User user, UserWrapper wrapper) : base(user, wrapper) { }

        /// <summary>
        /// Replaces the inherited ResurrectionPrices dictionary as a whole with the given one.
        /// </summary>
        public void SetRessurectionPrices(Dictionary<int, double> prices)
        {
            ResurrectionPrices = prices;
        }

        /// <summary>
        /// Parts that are null, empty or not positive are skipped, so a prize with only resources
        /// touches nothing else.
        /// </summary>
        public RewardUndoState GivePrize(UserPrize prize)
        {
            var state = new RewardUndoState();

            if (prize.Resources != null)
                User.Resources.Add(prize.Resources);

            if (prize.DrawingParts != null && prize.DrawingParts.Count > 0)
            {
                foreach (var part in prize.DrawingParts)
                {
                    User.Drawings.AddDrawingPart(part);
                }
            }
            if (prize.Troops != null)
            {
                User.Troops.AddTroops(prize.Troops, AppModel.Settings.Features.HideTroopsToBunker);
            }
            if (prize.Experience > 0)
            {
                // The level-up result is kept in the state because UndoGivePrize hands it back to
                // RemovePoints.
                state.LevelUpState = User.Experience.AddPoints(prize.Experience, false);
            }
            if (prize.SkillPoints > 0)
            {
                User.Skills.Points += prize.SkillPoints;
            }
            if (prize.VipPoints > 0)
            {
                state.VipState = User.Vip.AddPoints(prize.VipPoints);
            }
            if (prize.BlackMarketItems != null && prize.BlackMarketItems.Count > 0)
            {
                foreach (var kvp in prize.BlackMarketItems)
                {
                    // Each key is added once per count, e.g. a value of 3 yields three separate
                    // items, and each is recorded so the undo removes these exact instances.
                    for (int i = 0; i < kvp.Value; i++)
                    {
                        var item = User.BlackMarket.AddItem(kvp.Key);
                        state.AddedItems.Add(item);
                    }
                }
            }
            return state;
        }

        public void UndoGivePrize(RewardUndoState rewardState, UserPrize prize)
        {
            if (prize.Resources != null)
                User.Resources.Substract(prize.Resources);

            if (prize.DrawingParts != null && prize.DrawingParts.Count > 0)
            {
                foreach (var part in prize.DrawingParts)
                {
                    User.Drawings.RemoveDrawingPart(part);
                }
            }
            if (prize.Troops != null)
            {
                // Uses the same HideTroopsToBunker flag as GivePrize.
                User.Troops.RemoveTroops(prize.Troops, AppModel.Settings.Features.HideTroopsToBunker);
            }
            if (prize.Experience > 0)
            {
                User.Experience.RemovePoints(rewardState.LevelUpState, prize.Experience);
            }
            if (prize.SkillPoints > 0)
            {
                User.Skills.Points -= prize.SkillPoints;
            }
            if (prize.VipPoints > 0)
            {
                User.Vip.UndoAddPoints(rewardState.VipState, prize.VipPoints);
            }
            if (prize.BlackMarketItems != null && prize.BlackMarketItems.Count > 0)
            {
                // Removes the recorded item instances rather than re-reading
                // prize.BlackMarketItems; the prize check only decides whether any were added.
                foreach (var item in rewardState.AddedItems)
                    User.BlackMarket.RemoveActiveItem(item);
            }
        }
    }
}
