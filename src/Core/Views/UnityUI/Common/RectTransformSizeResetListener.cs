/*
 * Keeps this RectTransform sized to a RectOnChangeNotifier. On each notifier change the width is
 * copied, and the height becomes the notifier's height plus the summed heights of the Borders
 * notifiers. Subscriptions are made in OnEnable and dropped in OnDisable; with no Notifier,
 * neither happens.
 */
using UnityEngine.EventSystems;
using UnityEngine;
using System.Collections.Generic;
using Assets.Core.Views.UnityUI.Common.Layouts;

namespace Assets.Core.Views.UnityUI.Common
{
    public class RectTransformSizeResetListener : UIBehaviour
    {
        public RectOnChangeNotifier Notifier;
        public List<RectOnChangeNotifier> Borders;
        private RectTransform _target;
        private float _borderSize;

        protected override void OnEnable()
        {
            if (Notifier == null)
            {
                return;
            }
            // Zeroed before Initialize adds the borders again, so re-enabling does not count them
            // twice. Borders must be non-null.
            _borderSize = 0;
            Initialize ();
            Notifier.Subscribe(OnChange);
        }

        protected override void OnDisable()
        {
            if (Notifier == null)
            {
                return;
            }
            Notifier.Unsubscribe(OnChange);
            _borderSize = 0;

            foreach (var border in Borders)
            {
                border.Unsubscribe(OnBordersChange);
            }
        }

        private void Initialize()
        {
            if (_target == null)
            {
                _target = GetComponent<RectTransform>();
            }
            if (Borders.Count <= 0)
            {
                return;
            }
            foreach (var border in Borders)
            {
                border.Subscribe(OnBordersChange);
                _borderSize += border.Size.y;
            }
        }

        /// <summary>
        /// Only recomputes the sum; the new value reaches the size on the next Notifier change.
        /// </summary>
        private void OnBordersChange()
        {
            _borderSize = 0;
            foreach (var border in Borders)
            {
                _borderSize += border.Size.y;
            }
        }

        protected void OnChange()
        {
            _target.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, Notifier.Size.x);
            // A 200 x 100 notifier with borders of 20 and 30 gives 200 x 150.
            _target.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, Notifier.Size.y + _borderSize);
        }
    }
}
