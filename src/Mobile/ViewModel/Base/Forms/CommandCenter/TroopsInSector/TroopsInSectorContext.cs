/*
 * Builds the troops-in-sector list from the command center's troop categories, followed by one row
 * per allied reinforcement unit in the sector. RefreshableContext drives it: Subscribe enables the
 * unit and troop change events, and Refresh rebuilds the whole list.
 */
using System.Collections.Generic;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Helpers;
using Assets.Mobile.ViewModel.Base.Helpers.TroopsHelpers;
using System.Linq;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Units;
using Assets.Core.Model.Gameplay.Map;
using Assets.Core.Model.Gameplay.Troops;

namespace Assets.Mobile.ViewModel.Base.Forms.CommandCenter.TroopsInSector
{
	public class TroopsInSectorContext : RefreshableContext
	{
        public readonly ContextList<TroopInSectorItemContext> TroopsInSectorList = new ContextList<TroopInSectorItemContext>();

        public TroopsInSectorContext()
        {
        }

        /// <summary>
        /// These unit and troop events are enabled so that additions, removals, state changes and
        /// troop changes can trigger Refresh.
        /// </summary>
        protected override void Subscribe(UserReadGuard user)
        {
            Subscriber.Enable(user.Units.OnUnitAdded);
            Subscriber.Enable(user.Units.OnUnitRemoved);
            Subscriber.Enable(user.Units.OnUnitStateChanged);
            Subscriber.Enable(user.Troops.OnTroopsChanged);
        }

        protected override void Refresh(UserReadGuard user)
        {
            // Category rows come first and ally rows after them, so the ally rows always sit at
            // the end of the list.
            TroopsInSectorList.Set(user, UnitHelper.GetCommandCenterTroopsCategories(user).Concat(GetAllyTroopsOwners(user)));
        }

        protected static IEnumerable<TroopInSectorItemContext.Params> GetAllyTroopsOwners(UserReadGuard user)
        {
            // Only ally reinforcement units with a state in the target sector are kept, sorted by
            // UnitId so that the row order does not change between refreshes.
            var units = user.Units.GetUnits(UnitFilterTypeId.Troops, UnitFilterStateId.Any, UnitFilterOwnerId.Ally, TroopsOrderId.Reinforcement)
                .Where(unit => unit.StateInTargetSector != null).OrderBy(unit => unit.UnitId).ToList();

            // With no ally units, a single unclickable EmptyUnitInfo row is returned that is both
            // first and last. With three units, index 0 is marked first and index 2 is marked
            // last.
            return units.Count == 0 ? new[]
            {
                new TroopInSectorItemContext.Params
                {
                    IsFirstInList = true,
                    Filter = TroopsFilterCategories.AllyUnitsAll,
                    IsLastInList = true,
                    IsUnclickable = true,
                    ItemUsageType = TroopInSectorItemContext.UsageType.EmptyUnitInfo
                }
            }
            : units.Select((unit, i) => new TroopInSectorItemContext.Params
            {
                IsFirstInList = i == 0,
                IsLastInList = i == units.Count - 1,
                CurrnentUnit = unit,
                Filter = TroopsFilterCategories.AllyUnit,
                ItemUsageType = TroopInSectorItemContext.UsageType.UnitInfo
            });
        }
	}
}
