using Assets.Core.Views.Base.Common.Bindings.Core;

namespace Assets.Core.Views.Base.Common
{
    /// <summary>
    /// A view: the data context its bindings resolve against. The context is enabled while the
    /// view is enabled and disabled with it; subclasses set Context in Awake before base.Awake and
    /// react in OnEnabled and OnDisabled.
    /// </summary>
    public abstract class BaseView : DataContext
    {
        protected virtual void Awake()
        {
        }

        protected void OnEnable()
        {
            EnableContext();
            OnEnabled();
        }

        protected void OnDisable()
        {
            DisableContext();
            OnDisabled();
        }

        protected virtual void OnDestroy()
        {
        }

        protected virtual void OnEnabled()
        {
        }

        protected virtual void OnDisabled()
        {
        }
    }
}
