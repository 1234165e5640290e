/*
 * Handles the expiry of a resource mining boost by renewing it for another paid period or removing
 * it. Renewal needs the boost type to exist in static data, auto-renewal to be on for that boost's
 * resource, and enough resources to pay. Additional effects are marked dirty afterwards in every
 * case.
 */
using System;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Gameplay.Users.Data;

namespace Assets.Core.Model.Gameplay.Normalization
{
    public class NEventBoostFinished : NEvent
    {
        private readonly ResourceMiningBoost miningBoost;

        public NEventBoostFinished(ResourceMiningBoost miningBoost, DateTime time) : base(time)
        {
            this.miningBoost = miningBoost;
        }

        protected override void PostProcess(UserEditGuard user, DateTime fromTime)
        {
            ConstructionData constructionData = user.ConstructionData;
            ResourceMiningBoostType miningBoostType = StaticData.GetResourceMiningBoostType(this.miningBoost.TypeId,
                this.miningBoost.BoostPercentage);
            // Removed when its static type is missing or auto-renewal is off for the matching
            // resource; any other boost type skips the auto-renewal checks.
            if (miningBoostType == null ||
                (miningBoost.TypeId == BoostTypeId.ResourcesMoney && !constructionData.ResourceMiningBoostAutoRenewalMoney ||
                 miningBoost.TypeId == BoostTypeId.ResourcesTitanite && !constructionData.ResourceMiningBoostAutoRenewalTitanite ||
                 miningBoost.TypeId == BoostTypeId.ResourcesUranium && !constructionData.ResourceMiningBoostAutoRenewalUranium)
                )
            {
                constructionData.ResourceMiningBoosts.Remove(miningBoost);
                user.Construction.ResourceMiningBoostsChanged.Enqueue();
            }
            else if (user.Resources.IsEnough(miningBoostType.Price))
            {
                // Extends from the old end time, not from now, so consecutive periods join without
                // a gap.
                miningBoost.Until += TimeSpan.FromHours(miningBoostType.Period);
                user.Resources.Substract(miningBoostType.Price);
            }
            else
            {
                // Cannot pay: the boost is dropped, but the auto-renewal flag is left as it is.
                constructionData.ResourceMiningBoosts.Remove(miningBoost);
                user.Construction.ResourceMiningBoostsChanged.Enqueue();
            }
            user.Effect.MarkAsDirtyAdditionalEffects();
        }
    }
}
