/*
 * Serializable records for alliance help with single-letter JSON keys: the object info embedded in
 * a help request, the alliance-side entry tracking which object and level has been requested, and
 * two per-type settings blocks.
 */
using Json;
using System;

namespace Assets.Core.Model.Gameplay.Alliances.Help.Data
{
    public class AllianceHelpObjUpgradableObjectInfo
    {
        [JsonAttribute("b")]
        public Int64 ObjId;

        [JsonAttribute("y")]
        public UpgradableObjectKindId KindId;

        [JsonAttribute("t")]
        public Int32 TypeId;

        [JsonAttribute("l")]
        public Int32 ObjLevel;

        [JsonAttribute("d")]
        public Nullable<Boolean> IsInventoryItemDestruction;

        [JsonAttribute("c")]
        public Int32 ConsulateLevel;
    }

    public class AllianceHelpUpgradableObjectInfo
    {
        [JsonAttribute("i")]
        public Int64 ObjectId;

        [JsonAttribute("k")]
        public UpgradableObjectKindId KindId;

        [JsonAttribute("l")]
        public Int32 Level;

        [JsonAttribute("d")]
        public Nullable<Boolean> IsDesctruction;

        /// <summary>
        /// The nullable destruction flag is stored as passed, including null.
        /// </summary>
        public AllianceHelpUpgradableObjectInfo(Int64 objectId, UpgradableObjectKindId kindId, Int32 level, Nullable<Boolean> isDestruction)
        {
            ObjectId = objectId;
            KindId = kindId;
            Level = level;
            IsDesctruction = isDestruction;
        }

        /// <summary>
        /// MemberwiseClone yields an independent copy because every field is a value type or a
        /// nullable value type. AddSceneObjectRequestAllianceHelpCmd relies on this to restore an
        /// entry's level on undo.
        /// </summary>
        public AllianceHelpUpgradableObjectInfo Clone()
        {
            return (AllianceHelpUpgradableObjectInfo) MemberwiseClone();
        }
    }


    public class AllianceHelpTypeInventoryInfo
    {
        [JsonAttribute("d")]
        public Boolean IsDesctruction;
    }

    public class AllianceHelpTypeSceneObjectInfo
    {
        [JsonAttribute("p")]
        public Double ConstructionTimeReducePercentsPerStep;

        [JsonAttribute("n")]
        public Double MinContructionTimeReduceSeconds;
    }
}
