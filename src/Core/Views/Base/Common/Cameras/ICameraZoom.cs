/*
 * Reports a camera's current, minimum and maximum zoom and its Transform. It can also send a
 * message to a root GameObject, optionally including inactive objects.
 */
using UnityEngine;

namespace Assets.Core.Views.Base.Common.Cameras
{
    public interface ICameraZoom
    {
        float GetZoom();
        float GetMinZoom();
        float GetMaxZoom();
        void SendMessageToRoot(GameObject root, bool includeInactive);
        Transform GetTransform();
    }
}
