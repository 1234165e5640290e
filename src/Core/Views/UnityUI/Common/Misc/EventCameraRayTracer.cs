/*
 * Turns pointer events on this camera's GameObject into physics hits. Each handler casts a ray
 * from the camera through the press position and forwards the event to components on the collider
 * it hits. A click calls IClick.Click and then IPointerClickHandler. A press calls
 * IPointerDownHandler and remembers the collider's IPointerUpHandler. A release notifies the up
 * handler under the press position and, when it differs, the remembered one. Start must cache the
 * camera before Raycast is used.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using Assets.Core.Views.Base.Common.Bindings.Commands;
using Assets.Core.Views.Base.Common.Managing;

namespace Assets.Core.Views.UnityUI.Common.Misc
{
    [RequireComponent(typeof(UnityEngine.Camera))]
    public class EventCameraRayTracer : MonoBehaviour, IPointerClickHandler, IPointerDownHandler, IPointerUpHandler
    {
        private UnityEngine.Camera _currentCamera;
        /// <summary>
        /// Default -1 sets every bit, so the ray can hit colliders on all layers.
        /// </summary>
        public LayerMask EventReceiverMask = -1;

        protected void Start()
        {
            _currentCamera = GetComponent<UnityEngine.Camera>();
        }

        /// <summary>
        /// Returns the first collider hit between the camera and its far clip plane along the ray
        /// through a screen point, or null when nothing on EventReceiverMask is hit. Callers test
        /// the result with Unity's bool conversion and stop on null.
        /// </summary>
        public Collider Raycast(Vector3 inPos)
        {
            var ray = _currentCamera.ScreenPointToRay(inPos);
            var layerMask = EventReceiverMask;
            RaycastHit hit;
            if (!Physics.Raycast(ray, out hit, _currentCamera.farClipPlane, layerMask))
            {
                return null;
            }

            return hit.collider;
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            // All three handlers cast from pressPosition, not the current pointer position, so
            // click and release resolve the object where the press began.
            var hitCollider = Raycast(eventData.pressPosition);
            if (!hitCollider)
            {
                return;
            }
            
            var buttonCommand = hitCollider.GetComponentCached<IClick>() as IClick;
            if (buttonCommand != null)
            {
                buttonCommand.Click();
            }

            var pointerClickHandler = hitCollider.GetComponentCached<IPointerClickHandler>();
            if (pointerClickHandler != null)
            {
                pointerClickHandler.OnPointerClick(eventData);
            }
        }

        private IPointerUpHandler _lastPointerUpHandler;
        
        public void OnPointerDown(PointerEventData eventData)
        {
            var hitCollider = Raycast(eventData.pressPosition);
            if (!hitCollider)
            {
                return;
            }

            var pointerDownHandler = hitCollider.GetComponentCached<IPointerDownHandler>();
            if (pointerDownHandler != null)
            {
                pointerDownHandler.OnPointerDown(eventData);
            }
            // Kept even when null; OnPointerUp calls it as well as the handler found under the
            // press position, unless the two are the same.
            _lastPointerUpHandler = hitCollider.GetComponentCached<IPointerUpHandler>();
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            var hitCollider = Raycast(eventData.pressPosition);
            if (!hitCollider)
            {
                return;
            }

            var pointerUpHandler = hitCollider.GetComponentCached<IPointerUpHandler>();
            if (pointerUpHandler != null)
            {
                pointerUpHandler.OnPointerUp(eventData);
            }

            // Skipped when null or when it is the same handler just called, so one handler gets at
            // most one OnPointerUp per release.
            if (_lastPointerUpHandler != null && _lastPointerUpHandler != pointerUpHandler)
            {
                _lastPointerUpHandler.OnPointerUp(eventData);
                
            } 
        }
    }
}
