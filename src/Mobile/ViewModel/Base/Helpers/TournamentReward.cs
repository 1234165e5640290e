/*
 * Holds a tournament reward as optional items, each a list of point-threshold steps that carry a
 * prize, and reports whether any step's prize contains an alliance reward.
 */
namespace Assets.Mobile.ViewModel.Base.Helpers
{
    using System.Collections.Generic;
    using Core.Model.Gameplay.Common;

    public class TournamentReward
    {
        public List<Item> OptionalItems;

        public bool ContainAllianceReward()
        {
            if (this.OptionalItems == null)
            {
                return false;
            }

            foreach (var item in this.OptionalItems)
            {
                // Null items, null step lists and null step rewards are skipped, and the first
                // alliance-bearing prize ends the search.
                if (item == null || item.Steps == null)
                {
                    continue;
                }

                foreach (var step in item.Steps)
                {
                    if (step.Reward != null && step.Reward.ContainAllianceReward())
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        public class Item
        {
            public List<Step> Steps;

            public class Step
            {
                public long Points;
                public UserPrize Reward;
            }
        }
    }
}
