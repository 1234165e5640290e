/*
 * Applies a layer's on or off state by gently enabling or disabling every IGentlyDisabler on this
 * object and its descendants. The resulting state is recorded in Active, which starts as true.
 */
using Assets.Core.Dependencies.Extensions;
using Assets.Core.ViewModel.Common.Navigation;
using UnityEngine;

namespace Assets.Core.Views.Base.Common.Managing
{
    public class LayerGentlyDisabler : MonoBehaviour, ILayerStateHandler
    {
        public LayerGentlyDisabler()
        {
            Active = true;
        }

        public bool Active { get; private set; }

        public void ApplyLayerState(bool state)
        {
            if (!gameObject)
            {
                return;
            }

            // Passing true includes inactive children, so disablers on objects that are already
            // hidden still receive the new state.
            var compDisablers = transform.GetComponentsInChildren<IGentlyDisabler>(true);
            foreach (var compDisabler in compDisablers.Safe())
            {
                var gentlyDisabler = compDisabler;
                // Equals(null) catches destroyed Unity components still referenced through the
                // interface, which a plain null check lets through.
                if (gentlyDisabler == null || gentlyDisabler.Equals(null))
                {
                    continue;
                }
                
                if (state)
                {
                    gentlyDisabler.EnableGently();
                }
                else
                {
                    gentlyDisabler.DisableGently();
                }
            }

            Active = state;
        }
    }
}
