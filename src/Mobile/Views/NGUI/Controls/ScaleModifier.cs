using System.Collections.Generic;
using UnityEngine;

namespace Assets.Mobile.Views.NGUI.Controls
{
    /// <summary>
    /// Shrinks Target to fit inside Container, never enlarging it: the scale is the smaller of the
    /// width and height ratios, capped at 1. Refreshed on enable and when the container resizes.
    /// </summary>
    [ExecuteInEditMode]
    public class ScaleModifier : MonoBehaviour
    {
        public UIWidget Container;
        public UIWidget Target;

        protected float ScaleValue { get; set; }

        protected void OnEnable()
        {
            if (Container != null)
            {
                Container.OnSizeChanged += Refresh;
            }
            Refresh();
        }

        protected void OnDisable()
        {
            if (Container != null)
            {
                Container.OnSizeChanged -= Refresh;
            }
        }

        protected virtual void Refresh()
        {
            foreach (var widget in GetWidgets())
            {
                if (widget == null)
                {
                    continue;
                }

                ScaleValue = CalculateScaleValue(widget);
                SetScale(widget, ScaleValue);
            }
        }

        protected virtual IEnumerable<UIWidget> GetWidgets()
        {
            yield return Target;
        }

        protected float CalculateScaleValue(UIWidget widget)
        {
            if (widget == null || Container == null || widget.width <= 0 || widget.height <= 0)
            {
                return 1f;
            }

            var scale = Mathf.Min((float) Container.width / widget.width, (float) Container.height / widget.height);
            return Mathf.Min(1f, scale);
        }

        protected void SetScale(UIWidget widget, float scale)
        {
            widget.transform.localScale = new Vector3(scale, scale, 1f);
        }

        /// <summary>
        /// Scales only along the axis on which the widget overflows the container.
        /// </summary>
        protected void SetDirectedScale(UIWidget widget, float scale)
        {
            if (Container == null)
            {
                SetScale(widget, scale);
                return;
            }

            var horizontal = widget.width * Container.height >= widget.height * Container.width;
            widget.transform.localScale = horizontal ? new Vector3(scale, 1f, 1f) : new Vector3(1f, scale, 1f);
        }
    }
}
