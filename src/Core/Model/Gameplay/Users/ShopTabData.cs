using System.Collections.Generic;

namespace Assets.Core.Model.Gameplay.Users
{
    /// <summary>
    /// Describes one shop tab: the groups that fill it and the item ids left out of it.
    /// </summary>
    public class ShopTabData
    {
        public ShopTabData()
        {
        }

        /// <summary>
        /// Tab
        /// </summary>
        public ShopTab Tab { get; set; }

        /// <summary>
        /// tab content group ids
        /// </summary>
        public List<int> Groups { get; set; }

        /// <summary>
        /// exclude item ids
        /// </summary>
        public int[] ExcludeIds { get; set; }
    }
}
