/*
 * Moves this object's local position to the Vector2 that the dictionary binding selects. The
 * implicit conversion to Vector3 sets z to 0.
 */
using Assets.Core.Views.Base.Common.Bindings.UI;
using UnityEngine;

namespace Assets.Core.Views.Base.Common.Bindings.Geometry
{
    public class MultiPositionsDictionaryBinding : DictionaryBinding<int, Vector2>
    {
        protected override void SetNewValue(Vector2 value)
        {
            transform.localPosition = value;
        }
    }
}
