using System;
using Assets.Core.Model.Gameplay.Common;
using Json;

namespace Assets.Core.Model.Gameplay.Locations.Notes
{
    /// <summary>
    /// Mine fields stored under short JSON keys. Changing a key string changes the serialized name,
    /// so existing data would no longer map onto the field.
    /// </summary>
    public class LocationNoteMineData
    {
        [Json("t")]
        public int TypeId;

        [Json("e")]
        public ResourceTypeId? ResourceTypeId;

        [Json("r")]
        public double ResourceTotal;

        [Json("m")]
        public long? MaxArtifactIssueCost;

        [Json("f")]
        public DateTime TimeFound;

        /// <summary>
        /// Drives both the static stop time and the hourly rate. Zero makes the rate infinite.
        /// </summary>
        [Json("l")]
        public double TimeToLiveDays;

        [Json("c")]
        public DateTime? DateFinalized;

        [Json("b")]
        public double CollectedResourceLimit;

        [Json("d")]
        public double CollectionTimeDelayHours;

        [Json("n")]
        public int? AttackersMinimalLevel;

        [Json("x")]
        public int? AttackersMaximalLevel;

        [Json("df")]
        public DateTime? FreeFrom;

        /// <summary>
        /// Non-null marks a dynamic mine, and zero means depleted.
        /// </summary>
        [Json("dr")]
        public double? Resources;

        [JsonSkip]
        public bool IsDynamic
        {
            get { return Resources != null; }
        }
    }
}
