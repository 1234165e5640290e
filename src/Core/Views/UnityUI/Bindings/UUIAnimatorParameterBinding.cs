/*
 * Marks one animator out of a group of several. The animator given as the new value gets one
 * integer parameter value, and every other non-null animator in Values gets a second value for the
 * same parameter name.
 */
using System.Linq;
using Assets.Core.Views.Base.Common.Bindings.UI;
using JetBrains.Annotations;
using UnityEngine;

namespace Assets.Core.Views.UnityUI.Bindings
{
    [PublicAPI]
    public class UUIAnimatorParameterBinding : MultiValueBinding<Animator>
    {
        public string AnimationParameterName;
        public int ClickedObjectParameterValueToSet;
        public int IgnoredObjectParameterValueToSet;

        protected override void SetNewValue(Animator value)
        {
            // A null selection changes no animator, so the previous marking stays in place.
            if (value == null)  return;
            value.SetInteger(AnimationParameterName, ClickedObjectParameterValueToSet);
            // The selected animator is left out of this loop so that its clicked value is not
            // overwritten.
            foreach (var animator in Values.Where(a => a != null && a != value))
            {
                animator.SetInteger(AnimationParameterName, IgnoredObjectParameterValueToSet);
            }
        }
    }
}
