/*
 * Extends IPathBuilder with resource paths. Tooltip and sector popup paths are keyed by any Enum
 * value, and building and treasure chest paths by prefab name.
 */
using System;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Navigation;

namespace Assets.Core.Views.Base.Common.Managing.ResourceManaging
{
    public interface ISocialPathBuilder : IPathBuilder {
        string GetToolTipPath(Enum toolTipType);
        string GetSectorPopupPath(Enum sectorPopupType);
        string GetBuildingPath(string buildingPrefabName);
        string GetTreasureChestPath(string chestPrefabName);
    }
}
