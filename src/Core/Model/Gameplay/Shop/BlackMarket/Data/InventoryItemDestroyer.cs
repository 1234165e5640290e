/*
 * Item destroyer payload that carries only a duration.
 */
using System;

namespace Assets.Core.Model.Gameplay.Shop.BlackMarket.Data
{
    public class InventoryItemDestroyer
    {
        [Json.Json("d")]
        public TimeSpan Duration;
    }
}
