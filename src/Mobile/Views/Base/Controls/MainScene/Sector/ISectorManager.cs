using System.Collections.ObjectModel;
using Assets.Core.Views.Base.Common;
using UnityEngine;

namespace Assets.Mobile.Views.Base.Controls.MainScene.Sector
{
    /// <summary>
    /// Read-only sector data: the drag camera, a read-only collection of building detail template
    /// GameObjects, the sector size and slot offset as Vector2, and whether animation is enabled.
    /// </summary>
    public interface ISectorManager
    {
        IDraggableCamera DragCamera { get;}
        ReadOnlyCollection<GameObject> BuildingDetailsTemplates { get; }
        Vector2 SectorSize { get; }
        Vector2 SlotsOffset { get; }
        bool AnimationEnabled { get; }
    }
}
