/*
 * Base for components whose start logic must run exactly once, whether Unity calls Start or
 * InstantiateInitController calls InstantiateInit first. OnEnable registers the component with the
 * controller on every enable.
 */
using UnityEngine;

namespace Assets.Core.Views.Base.Common.Managing
{
    public abstract class InstantiateInitBehaviour : MonoBehaviour, IInstantiateInitable
    {
        protected bool IsStarted { get; private set; }

        void IInstantiateInitable.InstantiateInit()
        {
            Start();
        }

        protected void OnEnable()
        {
            InstantiateInitController.AddToInit(this);

            OnEnabling();
        }

        protected void Start()
        {
            // IsStarted turns the second path into a no-op, so OnStarting runs once per component.
            if (IsStarted)
            {
                return;
            }

            IsStarted = true;
            OnStarting();
        }

        protected virtual void OnEnabling()
        {
        }

        protected virtual void OnStarting()
        {
        }

    }
}
