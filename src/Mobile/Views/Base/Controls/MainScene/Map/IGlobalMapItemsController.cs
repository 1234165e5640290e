/*
 * Controls global map items. It unbinds, forces an update, and scrolls to a map position plus a
 * Vector3 offset. It also exposes the activation-running property, the current camera zoom, the
 * draggable camera and the item show duration.
 */
using System;
using Assets.Core.Model.Gameplay.Map;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.Views.Base.Common;
using Assets.Core.Views.Base.Common.Cameras;

namespace Assets.Mobile.Views.Base.Controls.MainScene.Map
{
    public interface IGlobalMapItemsController
    {
        void Unbind();
        void ForceUpdate();
        /// <summary>
        /// callback defaults to null, so callers may leave it out.
        /// </summary>
        void MoveScrollViewToPos(MapPosStruct pos, UnityEngine.Vector3 offset, Action callback = null);
        BoolProperty IsActivationRunning { get; }
        ICameraZoom CurrentCameraZoom { get; }
        IDraggableCamera DraggableCamera { get; }
        float ItemShowDuration { get; }
    }
}
