using UnityEngine;

namespace Assets.Core.Views.Base.Common.Misc
{
    /// <summary>
    /// A behaviour that registers with the scene activity manager for the events sent before its
    /// object is switched on or off.
    /// </summary>
    public abstract class ActivatingPreEventBehaviour : MonoBehaviour, IActivatingPreEvent
    {
        protected void Awake()
        {
            AppView.SceneActivityManager.Register(this);
        }

        protected void OnDestroy()
        {
            AppView.SceneActivityManager.Unregister(this);
        }

        public void OnPreEnable()
        {
            OnPreEnabling();
        }

        public void OnPreDisable()
        {
            OnPreDisabling();
        }

        protected virtual void OnPreEnabling()
        {
        }

        protected virtual void OnPreDisabling()
        {
        }
    }
}
