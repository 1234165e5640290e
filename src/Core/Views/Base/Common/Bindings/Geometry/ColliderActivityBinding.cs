/*
 * Enables or disables the Collider on this GameObject to match the bound boolean, doing nothing if
 * none is attached.
 */
using UnityEngine;

namespace Assets.Core.Views.Base.Common.Bindings.Geometry
{
    [AddComponentMenu("Braredex/Binding/Collider Activity Binding")]
    public class ColliderActivityBinding : BooleanBinding
    {
        protected override void ApplyNewValue(bool newValue)
        {
            Collider collider = GetComponent<Collider>();
            if (collider != null) collider.enabled = newValue;
        }
    }
}
