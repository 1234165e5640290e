/*
 * Supplies the dynamic mines type filter entries: the base AllTypes entry, followed by four
 * resource type localization keys in this order.
 */
using Assets.Core.Dependencies.Utility;

namespace Assets.Mobile.ViewModel.Military.Forms.Radar
{
    public class MilitaryRadarDynamicMinesContext : Base.Forms.Radar.RadarDynamicMinesContext
    {
        protected override SmartIEnumerable<string> GetMenuTypes()
        {
            return new[]
                {
                    AllTypes,
                    "forms-radar-resourceType-uranium",
                    "forms-radar-resourceType-titanite",
                    "forms-radar-resourceType-money",
                    "forms-radar-resourceType-goldMoney"
                };
        }
    }
}
