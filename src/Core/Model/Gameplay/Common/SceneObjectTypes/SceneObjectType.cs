/*
 * Describes one kind of scene object loaded from JSON: an id, localized texts, graphics and sale
 * info, plus optional blocks for each category. The Is properties report a category by checking
 * whether its block is non-null. An object with several blocks set therefore reports several
 * categories at once. DrawingInfo has no matching Is property.
 */
using Assets.Core.Model.Common;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info;
using Json;

namespace Assets.Core.Model.Gameplay.Common.SceneObjectTypes
{
    public class SceneObjectType
    {
        [JsonAttribute("i")] public int Id;
        [JsonAttribute("n")] public LocalizedText Name;
        [JsonAttribute("d")] public LocalizedText Description;
        [JsonAttribute("e")] public LocalizedText DescriptionExteneded;
        [JsonAttribute("gi")] public GraphicsTypeInfo GraphicsInfo;
        [JsonAttribute("si")] public SaleableTypeInfo SaleableInfo;

        [JsonAttribute("bi")] public BuildingTypeInfo BuildingInfo;
        
        [JsonAttribute("ti")] public TroopsTypeInfo TroopsInfo;
        [JsonAttribute("ci")] public TechnologyTypeInfo TechnologyInfo;
        [JsonAttribute("di")] public DrawingTypeInfo DrawingInfo;
        
        [JsonAttribute("mi")] public GemTypeInfo GemInfo;
        [JsonAttribute("ri")] public InventoryItemTypeInfo InventoryItemInfo;

        /// <summary>
        /// Each flag is true exactly when the matching block is non-null and is recomputed on every
        /// read.
        /// </summary>
        public bool IsTechnology { get { return TechnologyInfo != null; } }
        public bool IsBuilding { get { return BuildingInfo != null; } }
        public bool IsTroop { get { return TroopsInfo != null; } }
        public bool IsGem { get { return GemInfo != null; } }
        public bool IsInventoryItem { get { return InventoryItemInfo != null; } }
    }
}
