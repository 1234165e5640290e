/*
 * Adds a typed TargetObject field that subclasses act on in OnChange.
 */
using UnityEngine;

namespace Assets.Mobile.Views.NGUI.Extensions.BindingListeners {
    public abstract class BaseBindingListener<T> : BaseBindingListener where T : Component {
        public T TargetObject;
    }
}
