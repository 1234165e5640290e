/*
 * JSON-mapped mine definition holding type, level, localized name, optional resource type and two
 * image URLs. Kind classifies the mine from its resource type, treating a missing type as an
 * artifact mine.
 */
using System;
using Json;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Locations.Mines;

namespace Assets.Core.Model.Gameplay.Static.Data {
    public class MineType {
        [JsonAttribute("i")]
        public int TypeId;
        [JsonAttribute("l")]
        public int Level;
        [JsonAttribute("n")]
        public LocalizedText TypeName;
        [JsonAttribute("r")]
        public ResourceTypeId? ResourceType;//null - artefact mine

        [JsonAttribute("u")]
        public string Url;
        [JsonAttribute("s")]
        public string SmallUrl;

        /// <summary>
        /// A null ResourceType gives Artifact, and the five listed resource types map to the kinds
        /// of the same name. Any other resource type throws ArgumentException, so a new mine
        /// resource needs a case here.
        /// </summary>
        public MineKindId Kind
        {
            get
            {
                if (ResourceType == null)
                    return MineKindId.Artifact;

                switch (ResourceType.Value)
                {
                    case ResourceTypeId.Uranium: return MineKindId.Uranium;
                    case ResourceTypeId.Titanite: return MineKindId.Titanite;
                    case ResourceTypeId.Money: return MineKindId.Money;
                    case ResourceTypeId.GoldMoney: return MineKindId.GoldMoney;
                    case ResourceTypeId.Biochips: return MineKindId.Biochips;
                }

                throw new ArgumentException("Unknown mine type kind");
            }
        }
    }
}
