/*
 * Sizes its own RectTransform to the preferred layout size of its content, capped on each axis by
 * a target rect's size or, without a target, by the serialized maximum. The layout system calls
 * SetLayoutHorizontal and then SetLayoutVertical. Each axis registers its sizeDelta component as
 * driven through the tracker and then sets the clamped size. Changes to the limits, enabling and
 * dimension changes only mark the layout for rebuild, and disabling releases the driven
 * properties.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Assets.Core.Views.UnityUI.Extensions.UI.TextExtentions
{
    [ExecuteInEditMode]
    [RequireComponent(typeof (RectTransform))]
    public class TextSizeFitter : UIBehaviour, ILayoutController, ILayoutSelfController
    {
        /// <summary>
        /// Limit setters ignore changes within this tolerance so tiny float differences do not
        /// trigger layout rebuilds.
        /// </summary>
        private const float floatTolerance = 0.0001f;

        [SerializeField]
        private float _maxHorizontal;
        [SerializeField]
        private float _maxVertical;

        [SerializeField]
        private RectTransform _target;

        public float MaxHorizontal
        {
            get { return _maxHorizontal; }
            set
            {
                if (System.Math.Abs(_maxHorizontal - value) > floatTolerance)
                {
                    _maxHorizontal = value;
                    SetDirty();
                }
            }
        }

        public float MaxVertical
        {
            get { return _maxVertical; }
            set
            {
                if (System.Math.Abs(_maxVertical - value) > floatTolerance)
                {
                    _maxVertical = value;
                    SetDirty();
                }
            }
        }

        private RectTransform m_Rect;
        private RectTransform rectTransform
        {
            get
            {
                if (m_Rect == null)
                    m_Rect = GetComponent<RectTransform>();
                return m_Rect;
            }
        }
        private DrivenRectTransformTracker _tracker = new DrivenRectTransformTracker();

        protected override void OnEnable()
        {
            base.OnEnable();
            SetDirty();
        }

        protected override void OnDisable()
        {
            // Releases the driven sizeDelta axes so the size can be edited again, then asks for a
            // rebuild so the layout no longer reflects this controller.
            _tracker.Clear();
            LayoutRebuilder.MarkLayoutForRebuild(rectTransform);
            base.OnDisable();
        }

        protected override void OnRectTransformDimensionsChange()
        {
            SetDirty();
        }



        private float GetSize(int axis)
        {
            // Reads m_Rect directly; it is filled by the rectTransform getter, which
            // HandleSelfFittingAlongAxis calls before this method.
            float ret = LayoutUtility.GetPreferredSize(m_Rect, axis);
            bool horizontal = axis == 0;


            float max = _target != null
                ? (horizontal ? _target.rect.width : _target.rect.height)
                : (horizontal ? MaxHorizontal : MaxVertical);

            // Clamped to [0, max]: a preferred width of 250 with a max of 200 gives 200, and a max
            // of 0 with no target collapses the axis to 0.
            return Mathf.Clamp(ret, 0f, max);
        }

        private void HandleSelfFittingAlongAxis(int axis)
        {
            _tracker.Add(this, rectTransform, axis == 0
                ? DrivenTransformProperties.SizeDeltaX
                : DrivenTransformProperties.SizeDeltaY);

            float size = GetSize(axis);

            rectTransform.SetSizeWithCurrentAnchors((RectTransform.Axis)axis, size);
        }


        public virtual void SetLayoutHorizontal()
        {
            // Clearing only on the horizontal pass lets the vertical pass add its axis to the same
            // tracker, so both sizeDelta components stay driven together.
            _tracker.Clear();
            HandleSelfFittingAlongAxis(0);
        }

        public virtual void SetLayoutVertical()
        {
            HandleSelfFittingAlongAxis(1);
        }

        private void SetDirty()
        {
            // Inactive components skip the rebuild request; OnEnable calls this again once the
            // component is active.
            if (!IsActive())
                return;

            LayoutRebuilder.MarkLayoutForRebuild(rectTransform);
        }

        
    }
}
