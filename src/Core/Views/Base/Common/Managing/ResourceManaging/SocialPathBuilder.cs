/*
 * Builds prefab resource paths by appending a name to a fixed folder prefix. Enum-typed forms,
 * popups, tooltips and sector popups go through the base class's Convert, while building and
 * treasure chest names are appended as given. The parameterless constructor supplies default
 * prefixes, and the form and popup folders always come from the base constructor.
 */
using System;

namespace Assets.Core.Views.Base.Common.Managing.ResourceManaging
{
    public class SocialPathBuilder : SfmPathBuilder, ISocialPathBuilder
    {
        protected readonly string ToolTipPath;
        protected readonly string SectorPopupPath;
        protected readonly string BuildingPath;
        protected readonly string TreauseChestPath;

        /// <summary>
        /// These are the default prefixes. The sector popup one has no trailing slash, so a
        /// converted name is joined straight onto "SectorBuilding".
        /// </summary>
        public SocialPathBuilder()
            : this(@"Prefabs/ToolTips/",
                   @"Prefabs/MainScene/Sector/SectorBuilding",
                   @"Prefabs/Buildings/",
                   @"Prefabs/Buildings/Treasure/")
        {
        }
        public SocialPathBuilder(string toolTipPath, string sectorPopupPath, string buildingPath, string treauseChestPath)
            : base(@"Prefabs/Forms/", @"Prefabs/Popups/")
        {
            ToolTipPath = toolTipPath;
            SectorPopupPath = sectorPopupPath;
            BuildingPath = buildingPath;
            TreauseChestPath = treauseChestPath;
        }

        #region PathGetters

        public string GetFormPath(Enum formType)
        {
            // Plain concatenation, so each prefix must carry its own separator.
            return string.Format("{0}{1}", FormPath, Convert(formType));
        }

        public string GetPopupPath(Enum popupType)
        {
            return string.Format("{0}{1}", PopupPath, Convert(popupType));
        }

        public string GetToolTipPath(Enum toolTipType)
        {
            return string.Format("{0}{1}", ToolTipPath, Convert(toolTipType));
        }

        public string GetSectorPopupPath(Enum sectorPopupType)
        {
            return string.Format("{0}{1}", SectorPopupPath, Convert(sectorPopupType));
        }

        public string GetBuildingPath(string buildingPrefabName)
        {
            // For example, "Tower" gives "Prefabs/Buildings/Tower" with the default prefix.
            return string.Format("{0}{1}", BuildingPath, buildingPrefabName);
        }

        public string GetTreasureChestPath(string chestPrefabName)
        {
            // The chest name is used as given, with no enum conversion.
            return string.Format("{0}{1}", TreauseChestPath, chestPrefabName);
        }
        #endregion
    }
}
