/*
 * Handles the expiry of a consumption bonus boost. The boost is renewed for another paid period if
 * its type exists and auto-renewal is on. If it cannot be paid, it is removed and auto-renewal is
 * switched off, unlike the mining boost.
 */
using System;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Static;

namespace Assets.Core.Model.Gameplay.Normalization
{
    public class NEventConsumptionBonusBoostFinished : NEvent
    {
        private readonly ResourceConsumptionBonusBoost _consumptionBoost;

        public NEventConsumptionBonusBoostFinished(ResourceConsumptionBonusBoost consumptionBoost, DateTime time) : base(time)
        {
            _consumptionBoost = consumptionBoost;
        }

        protected override void PostProcess(UserEditGuard user, DateTime fromTime)
        {
            var constructionData = user.ConstructionData;
            var resourceConsumptionBonusBoostType = Static.StaticData.GetResourceConsumptionBonusBoostType(_consumptionBoost.TypeId, _consumptionBoost.BoostPercentage);
            // Either a missing static type or auto-renewal being off leads straight to removal.
            if (resourceConsumptionBonusBoostType != null && constructionData.ResourceConsumptionBonusBoostAutoRenewal)
            {
                if (user.Resources.IsEnough(resourceConsumptionBonusBoostType.Price))
                {
                    // Extends from the previous end time, so renewed periods join up.
                    _consumptionBoost.Until += TimeSpan.FromHours(resourceConsumptionBonusBoostType.Period);
                    user.Resources.Substract(resourceConsumptionBonusBoostType.Price);
                }
                else
                {
                    constructionData.ResourceConsumptionBonusBoosts.Remove(_consumptionBoost);
                    // Switching auto-renewal off here means a later expiry of another consumption
                    // boost will not try to renew it.
                    constructionData.ResourceConsumptionBonusBoostAutoRenewal = false;
                }
            }
            else
            {
                constructionData.ResourceConsumptionBonusBoosts.Remove(_consumptionBoost);
            }
            // Runs after every branch so effects are recalculated with the boost's new state.
            user.Effect.MarkAsDirtyAdditionalEffects();
        }
    }
}
