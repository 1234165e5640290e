/*
 * Runs a resource-only normalization with no pre or post step. It adds troop upkeep to the
 * sector's hourly rates and credits the span's production. It then clips stocks to their limits
 * and caches the rates on the user's resources.
 */
using System;
using Assets.Core.Model.Gameplay.Common;

namespace Assets.Core.Model.Gameplay.Normalization
{
	public class NEventLight : NEventBase
    {
	    public NEventLight(DateTime time) : base(time) { }

        protected override void NormalizeResources(UserEditGuard user, DateTime fromTime, DateTime toTime)
	    {
	        // Calculations below: resources/hour
            SectorResources sectorResources = CalculateSectorResources(user, toTime, AppModel.Settings.Features.LocalStorage.Enabled);
	        Resources troopsResources = CalculateTroopsResources(user);
	        sectorResources.RealPerHour.Add(troopsResources);
	        sectorResources.RealPerHourWithoutStorage.Add(troopsResources);
	        
	        // With zero or negative hours nothing is credited, but the threshold and cache steps
	        // below still run.
	        double hours = (toTime - fromTime).TotalHours;

	        Resources minedResources = new Resources();
	        if (hours > 0)
            {
                UpdateLocalStorages(sectorResources, hours, minedResources);
                var actualMined = UpdateAccount(user, sectorResources, hours); // Не должно быть отрицательным, если нет - значит в клиенте не заклампили вниз значения
                // Money spent by upkeep is not counted as mined, so a loss does not lower the
                // tally.
                if (actualMined.Money < 0)
                {
                    actualMined.Money = 0;
                }
                minedResources.Add(actualMined);
            }

            // Runs after crediting so the excess over limits is removed both from the stock and
            // from minedResources.
            ApplyThreshold(user.Resources, sectorResources, minedResources);
            user.Resources.Cache(sectorResources, troopsResources);
        }
    }
}
