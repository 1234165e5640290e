/*
 * A MonoBehaviour holding a virtual IsSelected flag for tabs, together with a protected enum of
 * visual selection states for subclasses.
 */
using UnityEngine;

namespace Assets.Core.Views.Base.Common.Buttons
{
    public class BaseToggleButton : MonoBehaviour, ITabBehaviour
    {
        public virtual bool IsSelected { get; set; }

        protected enum SelectionState
        {
            Normal,
            Highlighted,
            Pressed,
            Toggled,
            Disabled,
        }
    }
}
