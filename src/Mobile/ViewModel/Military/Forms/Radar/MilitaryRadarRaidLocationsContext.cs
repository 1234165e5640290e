/*
 * Extends the base raid-location radar view model with a counter of moving attacks that target
 * raid locations, shown against the limit set by the user's technologies. It also listens to unit
 * changes, since the counter depends on units. Each location entry is built as a
 * MilitaryRaidLocationContext.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Core.Model;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Common.SceneObjects;
using Assets.Core.Model.Gameplay.Raids.Data;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Gameplay.Units;
using Assets.Mobile.ViewModel.Base.Forms.Radar;
using Assets.Core.ViewModel.Common;
using Assets.Core.ViewModel.Common.Contextes.Core;

namespace Assets.Mobile.ViewModel.Military.Forms.Radar
{
    public class MilitaryRadarRaidLocationsContext : RadarRaidLocationsContext
    {
        /// <summary>
        /// Formatted as "count/limit", e.g. "2/3".
        /// </summary>
        public readonly StringProperty MovingUnitsCountInfo = new StringProperty();

        public MilitaryRadarRaidLocationsContext()
        {
        }

        protected override void Subscribe(UserReadGuard user)
        {
            base.Subscribe(user);
            // Unit events are subscribed because the counter computed in Refresh depends on the
            // user's units as well as on raid locations.
            Subscriber.Enable(user.Units.OnUnitAdded);
            Subscriber.Enable(user.Units.OnUnitRemoved);
            Subscriber.Enable(user.Units.OnUnitStateChanged);
        }

        protected override void Refresh(UserReadGuard user)
        {
            // The base refresh runs first, so the location list is updated before the counter is
            // set.
            base.Refresh(user);

            // Only moving attacks whose target type is RaidLocation are counted. Attacks aimed at
            // other map objects do not use up this limit.
            var movingAttackUnitCount = user.Units.GetMovingAttacks().Count(u => u.TargetTypeId == MapObjectTypeId.RaidLocation);
            var movingAttackUnitMaxCount = user.Technologies.GetMovingUnitCountLimit().RaidLocationsCount;

            MovingUnitsCountInfo.Set(string.Format("{0}/{1}", movingAttackUnitCount, movingAttackUnitMaxCount));
        }

        protected override void SetLocations(UserReadGuard user, IEnumerable<RaidLocation> locations)
        {
            // Builds the entries as the military subtype so they carry the organisation and
            // description fields.
            Collection.GetSetter(locations).Set<MilitaryRaidLocationContext>(user);
        }
    }
}
