/*
 * Holds VIP level entries from JSON and finds one by level number.
 */
using System.Collections.Generic;
using System.Linq;

namespace Assets.Core.Model.Gameplay.Static.Data
{
    public class StaticVipData
    {
        [Json.Json("l")]
        public List<VipLevelInfo> VipLevels;

        public StaticVipData()
        {

        }

        public VipLevelInfo GetVipLevelInfo(int level)
        {
            // Returns null for an unknown level; on duplicate levels the first entry wins.
            return VipLevels.FirstOrDefault(v => v.Level == level);
        }
    }
}
