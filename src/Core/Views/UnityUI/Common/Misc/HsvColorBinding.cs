/*
 * Builds an HSV vector from three int values and pushes it to the IHsvChangeable on this object,
 * and optionally to those below it. Each component comes from a bound property when its path is
 * set, and otherwise from the matching H, S or V field. Bind looks up and subscribes the
 * properties, OnChange recomputes the vector, and Unbind unsubscribes them.
 */
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.Views.Base.Common.Bindings;
using Assets.Core.Views.Base.Common.Bindings.Core;
using Assets.Core.Views.Base.Common.Rendering;
using UnityEngine;
using Property = Assets.Core.ViewModel.Common.Contextes.Core.Property<int>;

namespace Assets.Core.Views.UnityUI.Common.Misc
{
    public class HsvColorBinding : BaseBinding
    {
        public IHsvChangeable HsvChangeable;

        public BindingPath PathH;
        public BindingPath PathS;
        public BindingPath PathV;

        public bool Recursively;

        public int H;
        public int S;
        public int V;

        protected override void RegisterPaths()
        {
            RegisterNotEmptyPath(PathH);
            RegisterNotEmptyPath(PathS);
            RegisterNotEmptyPath(PathV);
        }

        protected override void OnAwake()
        {
            base.OnAwake();
            // Looked up only here; if none is found, an error is logged and OnChange does nothing
            // while the field stays null.
            HsvChangeable = GetComponent<IHsvChangeable>();
            if (HsvChangeable == null)
            {
                Debug.LogError("HsvColorBinding. ImageWithHSL required!");
            }
        }

        private Property _propertyH;
        private Property _propertyS;
        private Property _propertyV;

        protected override void Bind()
        {
            _propertyH = GetAndSubscribeProperty(_propertyH, PathH);
            _propertyS = GetAndSubscribeProperty(_propertyS, PathS);
            _propertyV = GetAndSubscribeProperty(_propertyV, PathV);
        }

        protected override void Unbind()
        {
            Unsubscribe(ref _propertyH);
            Unsubscribe(ref _propertyS);
            Unsubscribe(ref _propertyV);
        }

        protected override void OnChange()
        {
            if (HsvChangeable == null)
                return;

            // Example: PathH empty with H = 5, PathS bound to a property holding 40, and PathV
            // empty with V = 10 give the vector (5, 40, 10).
            var h = _propertyH == null ? H : (int)_propertyH.GetRawValue();
            var s = _propertyS == null ? S : (int)_propertyS.GetRawValue();
            var v = _propertyV == null ? V : (int)_propertyV.GetRawValue();

            var hsv = new Vector3(h, s, v);
            HsvChangeable.SetHsv(hsv);

            if (Recursively)
                SetRecursively(transform, hsv);
        }

        protected void SetRecursively(Transform tr, Vector3 hsv)
        {
            if (tr == null)
                return;
            foreach (Transform t in tr)
            {
                // GetComponentInChildren searches t itself and then its descendants and returns
                // the first match; the recursive call then repeats the step for t's own children.
                var imageWithHsl = t.GetComponentInChildren<IHsvChangeable>();
                if (imageWithHsl != null)
                {
                    imageWithHsl.SetHsv(hsv);
                }

                SetRecursively(t, hsv);
            }
        }

        private Property GetAndSubscribeProperty(Property p, BindingPath path)
        {
            // An empty path returns the property passed in unchanged, which starts as null, so
            // that component falls back to its field.
            if (path == null || path.Empty)
                return p;
            p = FindProperty<int>(path);
            Subscribe(p);
            return p;
        }
    }
}
