/*
 * Drives the visibility of several UI elements from one boolean. Graphics and canvas groups fade
 * between zero and their visible alpha, layout elements leave or rejoin layout, and interactable
 * widgets gain or lose raycast targeting. A second set of lists receives the inverted flag.
 * Graphic alphas are remembered per object, so a hidden graphic comes back at its earlier alpha
 * rather than at full opacity.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Assets.Core.Dependencies.Logging;
using Assets.Core.Views.Base.Common.Bindings;
using Assets.Core.Views.UnityUI.Extensions.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Core.Views.UnityUI.Bindings.UI
{
    public class UUIMultiVisibilityBinding : BooleanBinding
    {
        private const float DisableValue = 0.0f;
        private const float EnableValue = 1.0f;

        private static readonly ILog Log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        [Header("Straight bool values for:")] public List<Graphic> GraphicList;
        public List<CanvasGroup> CanvasGroups;
        public List<LayoutElement> LayoutElements;
        public List<InteractableWidget> InteractableWidgets;

        [Header("Inverted bool values for:")] public List<Graphic> InvertedGraphicList;
        public List<CanvasGroup> InvertedCanvasGroups;
        public List<LayoutElement> InvertedLayoutElements;
        public List<InteractableWidget> InvertedInteractableWidgets;

        /// <summary>
        /// Visible alpha for each graphic, captured when it is hidden or first shown; canvas groups
        /// don't use it and always return to full opacity.
        /// </summary>
        private readonly Dictionary<Behaviour, float> _defaultAlphas = new Dictionary<Behaviour, float>();

        protected override void ApplyNewValue(bool value)
        {
            // The straight graphic and canvas group lists pass null entries on to SetAlpha, which
            // logs an error and skips them; the other lists filter nulls out silently.
            if (GraphicList != null)
                foreach (var g in GraphicList)
                    SetAlpha(g, value);

            if (CanvasGroups != null)
                foreach (var cvg in CanvasGroups)
                    SetAlpha(cvg, value);

            // Shown elements take part in layout; hidden ones are ignored by layout groups, so
            // they stop taking up room.
            if (LayoutElements != null)
                foreach (var e in LayoutElements.Where(element => element != null))
                    e.ignoreLayout = !value;

            if (InteractableWidgets != null)
                foreach (var w in InteractableWidgets.Where(element => element != null))
                    w.raycastTarget = value;

            // И инвертированные тоже
            if (InvertedGraphicList != null)
                foreach (var g in InvertedGraphicList.Where(element => element != null))
                    SetAlpha(g, !value);

            if (InvertedCanvasGroups != null)
                foreach (var cvg in InvertedCanvasGroups.Where(element => element != null))
                    SetAlpha(cvg, !value);

            if (InvertedLayoutElements != null)
                foreach (var e in InvertedLayoutElements.Where(element => element != null))
                    e.ignoreLayout = value;

            if (InvertedInteractableWidgets != null)
                foreach (var w in InvertedInteractableWidgets.Where(element => element != null))
                    w.raycastTarget = !value;
        }

        private void SetAlpha(Graphic target, bool value)
        {
            if (target == null)
            {
                Log.Error("Target is null", null, this);
                return;
            }

            var newColor = target.color;

            // Hiding always records the current alpha, while showing records it only the first
            // time. For example, a graphic at 0.6 that is hidden stores 0.6 and goes to alpha 0;
            // when shown again it returns to 0.6.
            if (!value || !_defaultAlphas.ContainsKey(target))
                _defaultAlphas[target] = newColor.a;

            // A stored alpha near zero, such as one recorded from an already hidden graphic,
            // becomes 1 so that showing never leaves the graphic invisible.
            if (_defaultAlphas[target] < float.Epsilon)
                _defaultAlphas[target] = EnableValue;

            newColor.a = !value ? DisableValue : _defaultAlphas[target];
            target.color = newColor;
        }

        private void SetAlpha(CanvasGroup target, bool value)
        {
            if(target == null)
            {
                Log.Error("Target is null", null, this);
                return;
            }

            target.alpha = !value ? DisableValue : EnableValue;
        }
    }
}
