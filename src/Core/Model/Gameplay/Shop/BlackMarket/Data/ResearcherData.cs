/*
 * Researcher payload that carries only a duration.
 */
using System;

namespace Assets.Core.Model.Gameplay.Shop.BlackMarket.Data
{
    public class ResearcherData
    {
        [Json.Json("d")]
        public TimeSpan Duration;
    }
}
