/*
 * Applies each Vector3 chosen by the multi-value binding as Euler angles to Target's local
 * rotation. OnAwake fails at once if no Target is assigned.
 */
using System;
using Assets.Core.Views.Base.Common.Bindings.UI;
using UnityEngine;

namespace Assets.Core.Views.UnityUI.Bindings.UI
{
    public class UUIMultiAngleBinding : MultiValueBinding<Vector3>
    {
        public Transform Target;

        protected override void OnAwake()
        {

            base.OnAwake();
            if (!Target)
            {

                throw new NullReferenceException("UUIMultiAngleBinding. Target is null");
            }
        }

        protected override void SetNewValue(Vector3 value)
        {
            Target.localRotation = Quaternion.Euler(value);
        }
    }
}
