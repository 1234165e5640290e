/*
 * Holds resource conversion job types from JSON, with lookups by id and by having a duration.
 */
using System.Collections.Generic;
using System.Linq;

namespace Assets.Core.Model.Gameplay.Static.Data
{
    public class StaticResourcesConversionData
    {
        public const int GoldMoneyJobTypeId = 100;
        [Json.Json("t")]
        public List<ResourcesConversionJobType> ConversionJobTypes;

        public StaticResourcesConversionData()
        {

        }

        public ResourcesConversionJobType GetType(int id)
        {
            // List.Find returns null when no job type has the id.
            return ConversionJobTypes.Find(t => t.Id == id);
        }

        public IEnumerable<ResourcesConversionJobType> GetJobsWithTime()
        {
            // Null, zero and negative durations are all excluded; the query is lazy and re-runs on
            // each enumeration.
            return ConversionJobTypes.Where(jobType => jobType.DurationHours.HasValue && jobType.DurationHours.Value > 0d);
        }
    }
}
