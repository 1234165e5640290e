
/*
 * Forwards the drag deltas it receives to the assigned ArcDragCamera, and does nothing when none
 * is assigned.
 */
using UnityEngine;
namespace Assets.Core.Views.Base.Common.Cameras
{
    public class AcrCameraDragSender : MonoBehaviour
    {
        public ArcDragCamera ArcDragCamera;
        
        public void OnDrag(Vector2 delta)
        {
            if (!ArcDragCamera)
            {
                return;
            }
            ArcDragCamera.OnDrag(delta);
        }
    }
}
