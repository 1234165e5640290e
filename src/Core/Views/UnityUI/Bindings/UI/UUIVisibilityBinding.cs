/*
 * Shows or hides UI through a bound boolean, in one of two ways. The ByColor mode sets the alpha
 * of the Graphic on Target, and with Recursive also on every descendant. It remembers each
 * graphic's alpha when hiding, so showing can restore it. The ByCanvasGroup mode simply sets the
 * group's alpha to 0 or 1.
 */
using System.Collections.Generic;
using Assets.Core.Views.Base.Common.Bindings;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Core.Views.UnityUI.Bindings.UI
{
    [UsedImplicitly]
    public class UUIVisibilityBinding : BooleanBinding
    {
        public VisibilityTypes VisibilityType;
        public Graphic Target;
        public CanvasGroup CanvasGroup;
        public bool Recursive;

        private float _alpha;
        private readonly Dictionary<Graphic, float> _alphas = new Dictionary<Graphic, float>();

        protected override void ApplyNewValue(bool value)
        {
            switch (VisibilityType)
            {
                case VisibilityTypes.ByColor:
                    // ByColor starts at Target's transform. Objects without a Graphic are skipped,
                    // but their children are still visited when Recursive is on.
                    SetAlphaRecursive(Target.transform, value);
                    break;
                case VisibilityTypes.ByCanvasGroup:
                    SetAlpha(CanvasGroup, value);
                    break;
            }
        }

        private void SetAlphaRecursive(Transform target, bool value)
        {
            var graphic = target.GetComponent<Graphic>();
            if (graphic)
            {
                SetAlpha(graphic, value);
            }
            if (!Recursive)
            {
                return;
            }
            // Recursion goes through the whole subtree, depth first, so every nested Graphic is
            // hidden or shown.
            foreach (Transform item in target.transform)
            {
                SetAlphaRecursive(item, value);
            }
        }

        /// <summary>
        /// Hiding stores each graphic's current alpha and showing restores it, or 1 if nothing was
        /// stored. Showing a graphic that is already visible leaves it alone.
        /// </summary>
        private void SetAlpha(Graphic target, bool value)
        {
            Color color = target.color;
            if (color.a > float.Epsilon)
            {
                if (value)
                {
                    return;
                }
            }
            // _alpha is only scratch space shared between calls. The real memory is the _alphas
            // map, keyed by graphic.
            if (!_alphas.TryGetValue(target, out _alpha) || _alpha < float.Epsilon)
            {
                _alpha = 1;
            }
            // A graphic is recorded only when it is visible at the moment of hiding. Hiding one
            // that is already at 0 keeps the earlier entry. So alpha 0.8, then hide, then hide
            // again, then show, gives 0.8.
            if (!value && color.a > float.Epsilon)
            {
                _alphas[target] = color.a;
            }
            color.a = !value ? 0 : _alpha;
            target.color = color;
        }

        private void SetAlpha(CanvasGroup target, bool value)
        {
            // Unlike the ByColor mode, no earlier alpha is kept: showing always sets the group to
            // 1.
            target.alpha = (!value ? 0 : 1);
            return;
        }

    }
}
