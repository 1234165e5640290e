/*
 * An active mining boost read from JSON: type, percentage, end time and an optional black-market
 * item id. LeftTime measures what remains against server time.
 */
using System;
using Json;

namespace Assets.Core.Model.Gameplay.Common
{
	public class ResourceMiningBoost
	{
        [JsonAttribute("t")]
        public BoostTypeId TypeId;

        [JsonAttribute("p")]
        public int BoostPercentage;

        [JsonAttribute("d")]
        public DateTime Until;

        [JsonAttribute("bi")]
        public int? BlackMarketItemId;

        /// <summary>
        /// Nothing clamps the result, so it turns negative once Until has passed. For example, an
        /// Until five minutes before server time gives minus five minutes.
        /// </summary>
        public TimeSpan LeftTime
        {
            get { return Until - AppModel.ServerTime.UtcNow; }
        }

        public ResourceMiningBoost Clone()
        {
            return new ResourceMiningBoost
            {
                BlackMarketItemId = BlackMarketItemId,
                TypeId = TypeId,
                Until = Until,
                BoostPercentage = BoostPercentage
            };
        }
    }
}
