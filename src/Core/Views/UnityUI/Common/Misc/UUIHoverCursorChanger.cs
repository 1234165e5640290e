/*
 * Shows a software pointer cursor while the pointer hovers this element and the default cursor
 * once it leaves. It does this through enter and exit callbacks registered at Awake on the
 * required event trigger.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Assets.Core.Views.UnityUI.Common.Misc
{
    [RequireComponent(typeof(UUICustomEventTrigger))]
    public class UUIHoverCursorChanger : UIBehaviour
    {
        public Texture2D Pointer;

        protected override void Awake()
        {
            base.Awake();
            var trigger = GetComponent<UUICustomEventTrigger>();
            trigger.RegisterEventCallback(EventTriggerType.PointerEnter, OnPointerEnter);
            trigger.RegisterEventCallback(EventTriggerType.PointerExit, OnPointerExit);
            // Overwrites any inspector value; if the resource is missing, this is null and
            // entering shows the default cursor.
            Pointer = Resources.Load<Texture2D>("Cursors/pointer_small");
        }

        public void OnPointerEnter()
        {
            Cursor.SetCursor(Pointer, Vector2.zero, CursorMode.ForceSoftware);
        }

        public void OnPointerExit()
        {
            Cursor.SetCursor(null, Vector2.zero, CursorMode.ForceSoftware);
        }
    }
}
