/*
 * Relays pointer and drag events that arrive on this object to SendToBehaviour, a MonoBehaviour
 * that does not receive them itself. Awake casts that target once to each handler interface, and
 * each callback forwards only when its cast succeeded. The required InteractableWidget gives the
 * object an invisible raycast target, so the EventSystem sends events here.
 */
namespace Assets.Core.Views.UnityUI.Extensions.UI
{
    using UnityEngine;
    using UnityEngine.EventSystems;

    [RequireComponent(typeof(InteractableWidget))]
    public class EventsProvider : MonoBehaviour,   
        IPointerClickHandler,
        IPointerDownHandler,
        IPointerUpHandler,
        IBeginDragHandler, 
        IDragHandler, 
        IEndDragHandler {
        [Header("MonoBehaviour that can't receive events directly")]
        public MonoBehaviour SendToBehaviour;
        
        private IBeginDragHandler  _beginDragHandler;
        private IDragHandler       _dragHandler;
        private IEndDragHandler    _endDragHandler;
        private IPointerClickHandler _pointerClickHandler;
        private IPointerDownHandler _pointerDownHandler;
        private IPointerUpHandler _pointerUpHandler;

        /// <summary>
        /// Runs once, so assigning SendToBehaviour after Awake has no effect. A null target, or one
        /// that lacks an interface, leaves that handler null, and those events are dropped.
        /// </summary>
        protected void Awake() {
            _beginDragHandler   = SendToBehaviour as IBeginDragHandler;
            _dragHandler        = SendToBehaviour as IDragHandler;
            _endDragHandler     = SendToBehaviour as IEndDragHandler;
            _pointerClickHandler     = SendToBehaviour as IPointerClickHandler;
            _pointerDownHandler = SendToBehaviour as IPointerDownHandler;
            _pointerUpHandler   = SendToBehaviour as IPointerUpHandler;
        }
        
        public void OnBeginDrag(PointerEventData eventData)
        {
            if (_beginDragHandler != null)
                _beginDragHandler.OnBeginDrag(eventData);
        }

        public void OnDrag(PointerEventData eventData)
        {
            if (_dragHandler != null)
                _dragHandler.OnDrag(eventData);
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            if (_endDragHandler != null)
                _endDragHandler.OnEndDrag(eventData);
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            // A click that arrives while the pointer is dragging is not forwarded, so releasing a
            // drag is not also reported as a click.
            if (_pointerClickHandler != null && !eventData.dragging)
                _pointerClickHandler.OnPointerClick(eventData);
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            if (_pointerDownHandler != null)
                _pointerDownHandler.OnPointerDown(eventData);
        }

        public void OnPointerUp(PointerEventData eventData) {
            if (_pointerUpHandler != null)
                _pointerUpHandler.OnPointerUp(eventData);
        }
    }
}
