/*
 * Scroll view over the global map. It exposes its current rect and a settable position, with
 * MapRectChanged and PositionChanged events, gives its draggable camera view, and can force a
 * refresh of the visible rect.
 */
using System;
using Assets.Core.Model.Gameplay.Map;
using Assets.Core.Views.Base.Common;

namespace Assets.Mobile.Views.Base.Controls.MainScene.Map
{
    public interface IGlobalMapScrollViewController
    {
        event Action MapRectChanged;
        event Action PositionChanged;
        MapRectStruct CurrentRect { get; }
        MapPosStruct CurrentPosition { get; set; }
        IDraggableCamera View { get; }
        void RefreshVisibleRectForced();
    }
}
