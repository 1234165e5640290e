/*
 * Abstract contract for components that switch an element between ChangableState values and
 * numbered presets. Anyone can read the state and preset index, but only subclasses change them,
 * and Execute applies the current combination.
 */
using UnityEngine;

namespace Assets.Core.Views.Base.Common.Buttons
{
    /// <summary>
    /// Contains methods for manipulating with state of some element
    /// </summary>
    public abstract class StateController : MonoBehaviour
    {
        public ChangableState State { get; protected set; }

        public int CurrentPresetIndex { get; protected set; }

        public abstract void Execute();

        public abstract void SetPreset(int index);

        public abstract void SetState(ChangableState state);

        public abstract void SetPresetAndForceTweenState(int index, bool tween);

        /// <summary>
        /// The default of true applies only when the call is made through a StateController
        /// reference, because C# takes default arguments from the static type.
        /// </summary>
        public abstract void SetStateAndForceTweenState(ChangableState state, bool tweenHsv = true);
    }
}
