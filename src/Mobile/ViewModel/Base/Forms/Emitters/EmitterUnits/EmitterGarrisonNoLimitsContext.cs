/*
 * Garrison tab for when defender limits are off. It relies on the base refresh, then lists the
 * units stationed at the emitter's location.
 */
using Assets.Core.Model.Gameplay;
using Assets.Mobile.ViewModel.Base.Helpers;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Forms.CommandCenter.TroopsInSector;
using Assets.Mobile.ViewModel.Base.Forms.Emitters.EmmiterUnits;

namespace Assets.Mobile.ViewModel.Base.Forms.Emitters.EmitterUnits
{
    public class EmitterGarrisonNoLimitsContext : EmitterUnitsTabContext
    {
        public readonly Collection<TroopInSectorItemContext> UnitsList = new Collection<TroopInSectorItemContext>();

        protected override void Refresh(UserReadGuard user)
        {
            base.Refresh(user);
            if (LocationRef.IsNull)
            {
                return;
            }
            var location = LocationRef.Get(user);
            // The helper gets the base class's LoadLocations along with the user and location. The
            // resulting list replaces UnitsList's contents on every refresh.
            var units = LocationsHelper.GetEmitterGarrisonUnitsList(user, location, LoadLocations);
            UnitsList.Set(user, units);
        }
    }
}
