/*
 * Turns a list of GameObjects on or off depending on whether ObservableRect fits inside RectToFit,
 * by width, by height or by both. Invert reverses the result. A check runs whenever this object's
 * own RectTransform changes size. When ObserveTargetRectChanges is set, a check also runs through
 * a RectOnChangeNotifier on ObservableRect, which is subscribed while this component is enabled.
 */
using System.Collections.Generic;
using Assets.Core.Views.UnityUI.Common.Layouts;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Assets.Core.Views.UnityUI.Common
{
    public class ActivityToggleBySizeFit : UIBehaviour
    {
        public enum FitType
        {
            Width,
            Height,
            WidthAndHeight
        }

        public List<GameObject> Targets;
        
        public RectTransform ObservableRect;
        public RectTransform RectToFit;
        public FitType Fit;

        /// <summary>
        /// Read only in Awake, so turning it on later does not add the notifier subscription.
        /// </summary>
        public bool ObserveTargetRectChanges;
        public bool Invert;
        
        private RectOnChangeNotifier _notifier;

        #region MonoBehaviour and callback(s)

        protected override void Awake()
        {
            if (ObserveTargetRectChanges)
            {
                _notifier = ObservableRect.GetComponent<RectOnChangeNotifier>();
            }
        }

        protected override void OnEnable()
        {
            // The subscription is paired with the removal in OnDisable, so a disabled component
            // gets no notifier calls.
            if (_notifier)
            {
                _notifier.Subscribe(Check);
            }
        }

        protected override void OnDisable()
        {
            if (_notifier)
            {
                _notifier.Unsubscribe(Check);
            }
        }

        #endregion

        #region Public API

        public void Check()
        {
            // activeSelf checks only this object's own flag, not whether its parents are active.
            if (!gameObject.activeSelf)
            {
                return;
            }

            var isActive = false;
            switch (Fit)
            {
                case FitType.Width:
                    // Equal sizes count as fitting. A width of 300 against 250 gives false, so the
                    // targets are turned off, or turned on with Invert.
                    isActive = ObservableRect.rect.width <= RectToFit.rect.width;
                    break;
                case FitType.Height:
                    isActive = ObservableRect.rect.height <= RectToFit.rect.height;
                    break;
                case FitType.WidthAndHeight:
                    isActive = ObservableRect.rect.width <= RectToFit.rect.width && ObservableRect.rect.height <= RectToFit.rect.height;
                    break;
            }
            isActive = !Invert ? isActive : !isActive;
            // Every target gets the same state on every check, whether or not it changed.
            foreach (var target in Targets)
            {
                target.SetActive(isActive);
            }
        }

        #endregion

        #region Interface implementations

        protected override void OnRectTransformDimensionsChange()
        {
            Check();
        }

        #endregion
    }
}
