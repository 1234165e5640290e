/*
 * Keeps a Target widget sized from a Parent widget, by default with width and height swapped. It
 * does this on each Parent size change, in edit mode as well as at runtime.
 */
using Assets.Core.Views.Base.Common.Misc.PropertyAttributes;
using UnityEngine;

namespace Assets.Mobile.Views.NGUI.Controls.MainScene.Map.Rulers
{
    [ExecuteInEditMode]
    public class WidgetNonAnchorSizeUpdater : MonoBehaviour
    {
        /// <summary>
        /// When Parent is edited in the inspector, Unsubscribe runs before the edit and Start after
        /// it, which moves the size subscription to the new parent.
        /// </summary>
        [ObservableProperty(EditedCallbackName = "Start", PreEditCallback = "Unsubscribe")]
        public UIWidget Parent;

        [ObservableProperty(EditedCallbackName = "UpdateTarget")]
        public UIWidget Target;

        public bool SwapHeightAndWidth = true;


        protected void Unsubscribe()
        {
            if (Parent != null)
            {
                Parent.OnSizeChanged -= UpdateTarget;
            }
        }

        protected void Start()
        {
            if (Parent != null)
            {
                Parent.OnSizeChanged += UpdateTarget;
            }
            UpdateTarget();
        }

        [ContextMenu("Update Target")]
        protected void UpdateTarget()
        {
            if (Target == null || Parent == null)
                return;

            // For example, a 100x40 parent gives a 40x100 target when swapping is on.
            Target.SetDimensions(SwapHeightAndWidth ? Parent.height : Parent.width,
                SwapHeightAndWidth ? Parent.width : Parent.height);
        }
    }
}
