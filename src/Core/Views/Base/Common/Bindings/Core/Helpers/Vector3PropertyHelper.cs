/*
 * Reads and writes a bound property as a Vector3, adapting Vector2 values and several scene object
 * types to a position. UpdateGetter and UpdateSetter try the types in a fixed order and keep the
 * first match; GetValue returns Vector3.zero and SetValue does nothing when none matched. Because
 * matching compares the nested type exactly, a property declared with a Component subclass other
 * than Transform is not picked up by the Component branch.
 */
using System;
using Assets.Core.ViewModel.Common.Contextes.Core;
using UnityEngine;

namespace Assets.Core.Views.Base.Common.Bindings.Core.Helpers
{
    public class Vector3PropertyHelper : PropertiesHelper<Vector3>
    {
        private Action<Vector3> _setter;
        private Func<Vector3> _getter;

        public Vector3PropertyHelper()
        {
        }

        public override Vector3 GetValue()
        {
            return _getter != null ? _getter() : Vector3.zero;
        }

        public override void SetValue(Vector3 val)
        {
            if (_setter != null) _setter(val);
        }

        public override bool UpdateGetter(Property p)
        {
            if (TryCreateGetter(p, out _getter))
            {
                return true;
            }

            Func<Vector2> vector2Getter;
            if (TryCreateGetter(p, out vector2Getter))
            {
                // Vector2 converts implicitly, with z set to 0.
                _getter = () => vector2Getter();
                return true;
            }

            Func<Transform> transformGetter;
            if (TryCreateGetter(p, out transformGetter))
            {
                _getter = () =>
                {
                    Transform val = transformGetter();
                    // Unity's overloaded equality treats destroyed objects as null here, so the
                    // getter returns zero for them.
                    return val != null ? val.position : Vector3.zero;
                };
                return true;
            }

            Func<Texture2D> textureGetter;
            if (TryCreateGetter(p, out textureGetter))
            {
                _getter = () =>
                {
                    Texture2D val = textureGetter();
                    // A texture yields its size rather than a position; for example, a 256 by 128
                    // texture gives (256, 128, 0).
                    return val != null ? new Vector3(val.width, val.height) : Vector3.zero;
                };
                return true;
            }

            Func<Component> componentGetter;
            if (TryCreateGetter(p, out componentGetter))
            {
                _getter = () =>
                {
                    Component val = componentGetter();
                    return val != null ? val.transform.position : Vector3.zero;
                };
                return true;
            }

            Func<GameObject> getter;
            if (TryCreateGetter(p, out getter))
            {
                _getter = () =>
                {
                    GameObject val = getter();
                    return val != null ? val.transform.position : Vector3.zero;
                };
                return true;
            }

            return false;
        }

        public override bool UpdateSetter(Property p)
        {
            if (TryCreateSetter(p, out _setter)) return true;

            Action<Vector2> vector2Setter;
            if (TryCreateSetter(p, out vector2Setter))
            {
                // The implicit conversion drops z, so (1, 2, 3) writes (1, 2).
                _setter = v => vector2Setter(v);
                return true;
            }

            // For object-typed properties the setter reads the current object from the property on
            // each call and moves its transform, leaving the property itself unchanged; a null
            // object is skipped. Texture2D has no setter branch, so such properties stay read-only
            // here.
            Func<Transform> transformGetter;
            if (TryCreateGetter(p, out transformGetter))
            {
                _setter = v =>
                {
                    Transform val = transformGetter();
                    if (val != null) val.position = v;
                };
                return true;
            }

            Func<Component> getter;
            if (TryCreateGetter(p, out getter))
            {
                _setter = v =>
                {
                    Component val = getter();
                    if (val != null) val.transform.position = v;
                };
                return true;
            }

            Func<GameObject> func;
            if (TryCreateGetter(p, out func))
            {
                _setter = v =>
                {
                    GameObject val = func();
                    if (val != null) val.transform.position = v;
                };
                return true;
            }

            return false;
        }
    }
}
