/*
 * Radar form context for this variant. It substitutes its own raid location and dynamic mines
 * subcontexts and limits which tab can be current. When the base class refreshes its location
 * counts, it also publishes a count of available raid locations.
 */
using System.Linq;
using System.Reflection;
using Assets.Core.Dependencies.Logging;
using Assets.Core.Model;
using Assets.Core.Model.Gameplay;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Forms.Radar;
using Assets.Mobile.ViewModel.Base.Helpers;

namespace Assets.Mobile.ViewModel.Military.Forms.Radar
{
    public class MilitaryRadarContext : RadarContext
    {
        public readonly IntProperty RaidLocationsCount = new IntProperty();

        protected static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        protected override RadarRaidLocationsContext GetRadarRaidLocationsContext()
        {
            return new MilitaryRadarRaidLocationsContext();
        }

        protected override RadarDynamicMinesContext GetRadarDynamicMinesContextContext()
        {
            return new MilitaryRadarDynamicMinesContext();
        }

        /// <summary>
        /// BuildingInfo and RaidLocations pass through unchanged. SideMissions, Locations and
        /// DynamicMines all map to index 4. Any other tab logs an error and falls back to 0.
        /// </summary>
        protected override int GetCurrentTab(UserReadGuard user)
        {
            Tab tab = (Tab)base.GetCurrentTab(user);
            switch (tab)
            {
                case Tab.BuildingInfo:
                case Tab.RaidLocations:
                    return (int)tab;
                case Tab.SideMissions:
                case Tab.Locations:
                case Tab.DynamicMines:
                    return 4;
                default:
                    Log.Error("Wrong tab argument.");
                    return 0;
            }
        }

        /// <summary>
        /// Base counts are updated first, then the raid count is set.
        /// </summary>
        protected override void SetLocationsCount()
        {
            base.SetLocationsCount();
            RaidLocationsCount.Set(GetRaidLocationsCount());
        }

        /// <summary>
        /// Counts only locations that LocationsHelper.IsAvailable accepts; a null location list
        /// gives 0.
        /// </summary>
        private int GetRaidLocationsCount()
        {
            using (var user = AppModel.ReadUserOrUseCurrent())
            {
                return user.Raids.Locations == null ? 0 : user.Raids.Locations.Where(LocationsHelper.IsAvailable).Count();
            }
        }
    }
}
