/*
 * Turns pointer input into up to four bound commands: press-and-hold, click, long press and drag.
 * Pointer down records the time. While the pointer stays pressed, Update fires the pressed command
 * once after 0.3 s. Update fires the long-press command once LongPressThreshold is reached and
 * then ends the press. A click fires only if released before the threshold and not while dragging.
 * Drag events end the press, are forwarded to every UUIDragHandler found in the parent chain, and
 * also fire the drag command, which pointer up fires as well.
 */
using System;
using Assets.Core.Views.Base.Common.Bindings.Core;
using Assets.Core.Views.UnityUI.Common.Swipe;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Assets.Core.Views.UnityUI.Bindings
{
    [PublicAPI]
    public class UUIOnLongPressBinding : BaseBinding, IPointerClickHandler, IPointerDownHandler,
        IPointerUpHandler, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        public BindingPath PressedPass;
        public BindingPath ClickPass;
        public BindingPath LongPressPath;
        public BindingPath DragPath;
        /// <summary>
        /// Seconds from pointer down. It is the upper limit for a click and the moment a long press
        /// fires. Update never fires anything before 0.3 s, whatever this value is.
        /// </summary>
        public float LongPressThreshold;

        protected Delegate PressedCommand;
        protected Delegate ClickCommand;
        protected Delegate LongPressCommand;
        protected Delegate DragCommand;

        private float _timePressed;
        /// <summary>
        /// Set once the pressed command has fired for the current press, so it runs only once per
        /// press. Cleared on pointer up and when a long press fires.
        /// </summary>
        private bool _copyingInited;
        /// <summary>
        /// True between pointer down and the end of the press. The end comes from pointer up, from
        /// the start of a drag, or from a long press firing. Update does nothing while it is false.
        /// </summary>
        private bool _pressed;
        private UUIDragHandler[] _dragHandlers;

        #region Binding Main
        protected override void RegisterPaths()
        {
            RegisterPath(ref PressedPass);
            RegisterPath(ref ClickPass);
            RegisterPath(ref LongPressPath);
            RegisterPath(ref DragPath);
        }

        protected override void Bind()
        {
            // GetComponentsInParent also returns a handler on this same object. The array is
            // filled at bind time, and the drag callbacks below iterate it.
            _dragHandlers = GetComponentsInParent<UUIDragHandler>();

            if(!LongPressPath.Empty)
            {
                LongPressCommand = FindCommand(LongPressPath);
            }
            if (!ClickPass.Empty)
            {
                ClickCommand = FindCommand(ClickPass);
            }
            if (!PressedPass.Empty)
            {
                PressedCommand = FindCommand(PressedPass);
            }
            if (!DragPath.Empty)
            {
                DragCommand = FindCommand(DragPath);
            }
        }

        /// <summary>
        /// Only the commands are cleared. _dragHandlers keeps the array from the last Bind.
        /// </summary>
        protected override void Unbind()
        {
            LongPressCommand = null;
            ClickCommand = null;
            PressedCommand = null;
            DragCommand = null;
        }
        #endregion

        #region IPointer
        public void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.dragging)
            {
                return;
            }
            // Measured from the last pointer down. With a threshold of 1 s, a release at 0.5 s
            // clicks and a release at 1.2 s does not.
            var timeDiff = Time.time - _timePressed;
            if (timeDiff < LongPressThreshold && ClickCommand != null)
            {
                ClickCommand.DynamicInvoke();
            }
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            _timePressed = Time.time;
            _pressed = true;
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            _copyingInited = false;
            _pressed = false;
            // The drag command runs on every pointer up, including plain clicks. It also runs when
            // a drag begins.
            if (DragCommand != null)
            {
                DragCommand.DynamicInvoke();
            }
        }

        protected void Update()
        {
            if (!_pressed)  return;

            var timeDiff = Time.time - _timePressed;

            // Presses shorter than 0.3 s never trigger the pressed or long-press commands here.
            if (timeDiff < .3f) return;

            if (!_copyingInited && PressedCommand != null)
            {
                _copyingInited = true;
                PressedCommand.DynamicInvoke();
            }

            // If LongPressCommand is null, _pressed stays true, and Update keeps checking each
            // frame until pointer up. With a threshold below 0.3 s, the pressed and long-press
            // commands both fire in the first frame past 0.3 s, with pressed first.
            if (Time.time - _timePressed >= LongPressThreshold && LongPressCommand != null)
            {
                _copyingInited = false;
                _pressed = false;
                LongPressCommand.DynamicInvoke();
            }
        }
        #endregion

        #region IDrag
        public void OnBeginDrag(PointerEventData eventData)
        {
            // Starting a drag ends the press, so no pressed or long-press command fires mid-drag.
            _pressed = false;
            for(var i=0; i<_dragHandlers.Length; i++)
            {
                _dragHandlers[i].OnBeginDrag(eventData);
            }
            if (DragCommand != null)
            {
                DragCommand.DynamicInvoke();
            }
        }

        public void OnDrag(PointerEventData eventData)
        {
            for (var i = 0; i < _dragHandlers.Length; i++)
            {
                _dragHandlers[i].OnDrag(eventData);
            }
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            for (var i = 0; i < _dragHandlers.Length; i++)
            {
                _dragHandlers[i].OnEndDrag(eventData);
            }
        }
        #endregion
    }
}
