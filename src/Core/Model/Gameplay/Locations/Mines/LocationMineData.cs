/*
 * Data shapes for a mine location as exchanged in JSON, each field mapped to a short key. Nullable
 * fields may be absent for a given mine. DynamicMineData holds the extra state of dynamic mines;
 * LocationNote.Update copies only its FreeFrom and Resources into the note.
 */
using System;
using System.Collections.Generic;
using Assets.Core.Model.Gameplay.Common;
using Json;

namespace Assets.Core.Model.Gameplay.Locations.Mines {
    public class LocationMineData {
        [JsonAttribute("t")]
        public int TypeId;
        [JsonAttribute("r")]
        public double ResourceTotal;
        [JsonAttribute("h")]
        public ResourceTypeId?  ResourceTypeId;
        [JsonAttribute("f")]
        public DateTime TimeFound;
        [JsonAttribute("l")]
        public double TimeToLiveDays;
        [JsonAttribute("b")]
        public double CollectedResourceLimit;
        [JsonAttribute("d")]
        public double CollectionTimeDelayHours;
        /// <summary>
        /// Set locally to server time by CollectMineResourcesCmd after a successful collection.
        /// </summary>
        [JsonAttribute("s")]
        public DateTime?  LastCollectionTime;
        [JsonAttribute("m")]
        public long? MaxArtifactIssueCost;
        [JsonAttribute("n")]
        public int? AttackersMinimalLevel;
        [JsonAttribute("x")]
        public int?  AttackersMaximalLevel;
        /// <summary>
        /// Null for mines without dynamic state; LocationNote.Update checks for this before reading
        /// it.
        /// </summary>
        [JsonAttribute("e")]
        public DynamicMineData DynamicMineData;
    }

    public class DynamicMineData {
        [JsonAttribute("t")]
        public int MineTypeInfoId;
        /// <summary>
        /// With the inactivity timeout from settings, this decides whether a note treats the
        /// dynamic mine as finalized.
        /// </summary>
        [JsonAttribute("f")]
        public DateTime?  FreeFrom;
        [JsonAttribute("r")]
        public double Resources;
        [JsonAttribute("s")]
        public double MiningSpeed;
        /// <summary>
        /// Keyed by troops type id.
        /// </summary>
        [JsonAttribute("c")]
        public Dictionary <int, double> CapacityBonusByTroopsTypeId;
    }
}
