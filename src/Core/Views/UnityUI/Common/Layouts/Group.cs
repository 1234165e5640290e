/*
 * Abstract layout group hooked into Unity's layout system through ILayoutGroup.
 * CalculateLayoutInputHorizontal collects the active, non-ignored child RectTransforms, in reverse
 * when UseReverseLayout is set. Every later pass uses that list, since Unity runs that pass first.
 * Subclasses call CalcAlongAxis to store total min, preferred and flexible sizes, which the
 * ILayoutElement properties report, and SetChildrenAlongAxis to place and size each child,
 * applying any per-child Padding component. Property setters, enabling, child changes, animation
 * and root resizes mark the layout for rebuild.
 */
namespace Assets.Core.Views.UnityUI.Common.Layouts
{
    using Assets.Core.Model.Common.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using UnityEngine;
    using UnityEngine.EventSystems;
    using UnityEngine.UI;

    [DisallowMultipleComponent]
    [RequireComponent(typeof(RectTransform))]
    [ExecuteInEditMode]
    public abstract class Group : UIBehaviour, ILayoutGroup
    {
        [SerializeField]
        private RectOffset _padding = new RectOffset();
        [SerializeField]
        private float _spacing;
        [SerializeField]
        private bool _childExpandWidth = true;
        [SerializeField]
        private bool _childExpandHeight = true;
        [SerializeField]
        private TextAnchor _childAlignment;
        /// <summary>
        /// A plain field rather than a setter-backed property, so changing it does not call
        /// SetDirty; it takes effect at the next rebuild.
        /// </summary>
        public bool UseReverseLayout;

        private RectTransform _rect;
        /// <summary>
        /// Records which child properties this group drives, so the inspector locks them. It is
        /// cleared on disable and at each horizontal input pass, then refilled by
        /// SetChildAlongAxis.
        /// </summary>
        private DrivenRectTransformTracker _tracker = new DrivenRectTransformTracker();
        /// <summary>
        /// The three size vectors are indexed by axis (0 = width, 1 = height), are written only by
        /// SetLayoutInputForAxis, and stay zero until the first CalcAlongAxis.
        /// </summary>
        private Vector2 _minSize = Vector2.zero;
        private Vector2 _preferredSize = Vector2.zero;
        private Vector2 _flexibleSize = Vector2.zero;
        /// <summary>
        /// Rebuilt from scratch on every horizontal input pass, so it is never serialized.
        /// </summary>
        [System.NonSerialized]
        private readonly List<RectTransform> _children = new List<RectTransform>();

        protected Group()
        {
            if (_padding == null)
                _padding = new RectOffset();
        }

        public RectOffset Padding
        {
            get { return _padding; }
            set { SetProperty(ref _padding, value); }
        }

        public float Spacing
        {
            get { return _spacing; }
            set { SetStructProperty(ref _spacing, value); }
        }

        public bool ChildExpandWidth
        {
            get { return _childExpandWidth; }
            set { SetStructProperty(ref _childExpandWidth, value); }
        }

        public bool ChildExpandHeight
        {
            get { return _childExpandHeight; }
            set { SetStructProperty(ref _childExpandHeight, value); }
        }

        public TextAnchor ChildAlignment
        {
            get { return _childAlignment; }
            set { SetStructProperty(ref _childAlignment, value); }
        }

        protected RectTransform RectTransform
        {
            // Looked up once and cached on first access.
            get { return _rect ?? (_rect = GetComponent<RectTransform>()); }
        }

        protected List<RectTransform> Children
        {
            get { return _children; }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            SetDirty();
        }

        /// <summary>
        /// Releases driven properties so children become editable again, and requests a rebuild so
        /// the surroundings are laid out without this group's control.
        /// </summary>
        protected override void OnDisable()
        {
            _tracker.Clear();
            LayoutRebuilder.MarkLayoutForRebuild(RectTransform);
            base.OnDisable();
        }

        protected override void OnDidApplyAnimationProperties()
        {
            SetDirty();
        }

        /// <summary>
        /// Example: with three children and UseReverseLayout set, indices are visited as 2, 1, 0,
        /// so the last child is laid out first.
        /// </summary>
        public virtual void CalculateLayoutInputHorizontal()
        {
            _children.Clear();
            var childCount = RectTransform.childCount;
            for (var i = 0; i < childCount; i++)
            {
                HandleChild(!UseReverseLayout ? i : childCount - 1 - i);
            }
            // Cleared here because the set passes that follow add each placed child again.
            _tracker.Clear();
        }

        /// <summary>
        /// Skips children that are not RectTransforms or are inactive in the hierarchy. A child is
        /// kept if it has no ILayoutIgnorer components, or if at least one of them has ignoreLayout
        /// false.
        /// </summary>
        private void HandleChild(int index)
        {
            var child = RectTransform.GetChild(index) as RectTransform;
            if (child == null || !child.gameObject.activeInHierarchy)
            {
                return;
            }

            var childComponents = new List<Component>();
            child.GetComponents(typeof (ILayoutIgnorer), childComponents);
            if (childComponents.Count == 0)
            {
                _children.Add(child);
                return;
            }

            if (childComponents.Cast<ILayoutIgnorer>().Any(ignorer => !ignorer.ignoreLayout))
            {
                _children.Add(child);
            }
        }

        /// <summary>
        /// Does nothing here; subclasses compute the vertical totals from the list built in the
        /// horizontal pass.
        /// </summary>
        public virtual void CalculateLayoutInputVertical()
        {
        }

        /// <summary>
        /// Each layout-element property returns the total cached by the last CalcAlongAxis for its
        /// axis, not a fresh measurement.
        /// </summary>
        public virtual float minWidth
        {
            get { return GetTotalMinSize(0); }
        }

        public virtual float preferredWidth
        {
            get { return GetTotalPreferredSize(0); }
        }

        public virtual float flexibleWidth
        {
            get { return GetTotalFlexibleSize(0); }
        }

        public virtual float minHeight
        {
            get { return GetTotalMinSize(1); }
        }

        public virtual float preferredHeight
        {
            get { return GetTotalPreferredSize(1); }
        }

        public virtual float flexibleHeight
        {
            get { return GetTotalFlexibleSize(1); }
        }

        /// <summary>
        /// Fixed at 0 for every group.
        /// </summary>
        public virtual int layoutPriority
        {
            get { return 0; }
        }

        public virtual void SetLayoutHorizontal()
        {
        }

        public virtual void SetLayoutVertical()
        {
        }

        protected float GetTotalMinSize(int axis)
        {
            return _minSize[axis];
        }

        protected float GetTotalPreferredSize(int axis)
        {
            return _preferredSize[axis];
        }

        protected float GetTotalFlexibleSize(int axis)
        {
            return _flexibleSize[axis];
        }

        /// <summary>
        /// Leading offset that aligns content of the given size inside the rect. TextAnchor runs
        /// from UpperLeft (0) to LowerRight (8) in rows of three, so value % 3 gives the column and
        /// value / 3 gives the row, each mapped to 0, 0.5 or 1. Example: MiddleCenter (4) on x with
        /// rect width 300, content 100 and padding left 10, right 10 gives surplus 180 and offset
        /// 10 + 90 = 100. Oversized content makes the surplus negative.
        /// </summary>
        protected float GetStartOffset(int axis, float requiredSpaceWithoutPadding)
        {
            var requiredSpace = requiredSpaceWithoutPadding + (axis == 0 ? Padding.horizontal : Padding.vertical);
            var availableSpace = RectTransform.rect.size[axis];
            var surplusSpace = availableSpace - requiredSpace;
            float alignmentOnAxis;

            if (axis == 0)
            {
                alignmentOnAxis = ((int) ChildAlignment%3)*0.5f;
            }
            else
            {
                alignmentOnAxis = ((int) ChildAlignment/3)*0.5f;
            }

            return (axis == 0 ? Padding.left : Padding.top) + surplusSpace*alignmentOnAxis;
        }

        protected void SetLayoutInputForAxis(float totalMin, float totalPreferred, float totalFlexible, int axis)
        {
            _minSize[axis] = totalMin;
            _preferredSize[axis] = totalPreferred;
            _flexibleSize[axis] = totalFlexible;
        }

        /// <summary>
        /// Applies the child's own Padding component before placing it. Example: pos 10, size 100,
        /// left 5, right 3 gives pos 15, size 92. The x axis is inset from the left edge and the y
        /// axis from the top edge, so y positions grow downward.
        /// </summary>
        protected void SetChildAlongAxis(RectTransform rect, int axis, float pos, float size)
        {
            if (rect == null)
            {
                return;
            }

            var childPadding = rect.GetComponent<Padding>();
            if (childPadding != null)
            {
                pos += axis == 0 ? childPadding.Data.left : childPadding.Data.top;
                size -= axis == 0
                    ? childPadding.Data.right + childPadding.Data.left
                    : childPadding.Data.bottom + childPadding.Data.top;
            }

            _tracker.Add(this, rect,
                DrivenTransformProperties.Anchors |
                DrivenTransformProperties.AnchoredPosition |
                DrivenTransformProperties.SizeDelta);

            rect.SetInsetAndSizeFromParentEdge(
                axis == 0 ? RectTransform.Edge.Left : RectTransform.Edge.Top,
                pos,
                size);
        }

        /// <summary>
        /// Sums child sizes on the main axis and takes their maximum on the cross axis. The cross
        /// axis is the one where isVertical differs from axis == 1; for a horizontal group that is
        /// axis 1. The expand flags raise each child's flexible weight to at least 1. Example on
        /// the main axis: padding 10 + 10, spacing 5, preferred sizes 50 and 30 give 20 + 55 + 35 −
        /// 5 = 105.
        /// </summary>
        protected void CalcAlongAxis(int axis, bool isVertical)
        {
            float combinedPadding = (axis == 0 ? Padding.horizontal : Padding.vertical);
            var totalMin = combinedPadding;
            var totalPreferred = combinedPadding;
            var totalFlexible = 0f;

            var alongOtherAxis = (isVertical ^ (axis == 1));
            foreach (var child in Children)
            {
                var padding = 0;
                var min = LayoutUtility.GetMinSize(child, axis);
                var preferred = LayoutUtility.GetPreferredSize(child, axis);
                var flexible = LayoutUtility.GetFlexibleSize(child, axis);

                if (axis == 0 ? ChildExpandWidth : ChildExpandHeight)
                    flexible = Mathf.Max(flexible, 1);

                if (alongOtherAxis)
                {
                    totalMin = Mathf.Max(min + combinedPadding + padding, totalMin);
                    totalPreferred = Mathf.Max(preferred + combinedPadding + padding, totalPreferred);
                    totalFlexible = Mathf.Max(flexible, totalFlexible);
                }
                else
                {
                    totalMin += min + Spacing + padding;
                    totalPreferred += preferred + Spacing + padding;
                    totalFlexible += flexible;
                }
            }

            // The loop adds spacing after every child, so one spacing is removed to leave only the
            // gaps between children; with no children nothing is removed.
            if (!alongOtherAxis && Children.Count > 0)
            {
                totalMin -= Spacing;
                totalPreferred -= Spacing;
            }
            // Ensures the preferred total is never reported below the min total.
            totalPreferred = Mathf.Max(totalMin, totalPreferred);
            SetLayoutInputForAxis(totalMin, totalPreferred, totalFlexible, axis);
        }

        /// <summary>
        /// Places children using the stored totals, so it must run after CalcAlongAxis has run for
        /// the same axis.
        /// </summary>
        protected void SetChildrenAlongAxis(int axis, bool isVertical)
        {
            var size = RectTransform.rect.size[axis];
            var alongOtherAxis = (isVertical ^ (axis == 1));

            if (alongOtherAxis)
            {
                // On the cross axis, each child fills the inner size when it is flexible, or is
                // capped at its preferred size otherwise, and is never below its min. Each child
                // is aligned on its own with GetStartOffset.
                var innerSize = size - (axis == 0 ? Padding.horizontal : Padding.vertical);
                foreach (var child in Children)
                {
                    var min = LayoutUtility.GetMinSize(child, axis);
                    var preferred = LayoutUtility.GetPreferredSize(child, axis);
                    var flexible = LayoutUtility.GetFlexibleSize(child, axis);

                    if (axis == 0 ? ChildExpandWidth : ChildExpandHeight)
                        flexible = Mathf.Max(flexible, 1);

                    var requiredSpace = Mathf.Clamp(innerSize, min, flexible > 0 ? size : preferred);
                    var startOffset = GetStartOffset(axis, requiredSpace);
                    SetChildAlongAxis(child, axis, startOffset, requiredSpace);
                }
            }
            else
            {
                float pos = (axis == 0 ? Padding.left : Padding.top);
                var totalFlexible = GetTotalFlexibleSize(axis);

                if (totalFlexible.Equals(0f) && GetTotalPreferredSize(axis) < size)
                {
                    // With no flexible space and content that fits, the whole run is aligned as a
                    // block. Padding is subtracted because GetStartOffset adds it back.
                    pos = GetStartOffset(axis, GetTotalPreferredSize(axis) - (axis == 0 ? Padding.horizontal : Padding.vertical));
                }

                var t = 0f;
                // t blends each child from min toward preferred as the available size goes from
                // the min total to the preferred total. When the totals are equal, t stays 0,
                // which avoids dividing by zero.
                if (!GetTotalMinSize(axis).Equals(GetTotalPreferredSize(axis)))
                    t = Mathf.Clamp01((size - GetTotalMinSize(axis)) / (GetTotalPreferredSize(axis) - GetTotalMinSize(axis)));

                var itemFlexibleMultiplier = 0f;
                // Space beyond the preferred total is shared in proportion to flexible weight.
                // Example: size 205, preferred total 105, two expanding children with weight 1
                // each give a multiplier of 50, so children of 50 and 30 become 100 and 80.
                if (size > GetTotalPreferredSize(axis) && GetTotalFlexibleSize(axis) > 0)
                    itemFlexibleMultiplier = (size - GetTotalPreferredSize(axis)) / GetTotalFlexibleSize(axis);

                foreach (var child in Children)
                {
                    var min = LayoutUtility.GetMinSize(child, axis);
                    var preferred = LayoutUtility.GetPreferredSize(child, axis);
                    var flexible = LayoutUtility.GetFlexibleSize(child, axis);

                    if (axis == 0 ? ChildExpandWidth : ChildExpandHeight)
                        flexible = Mathf.Max(flexible, 1);

                    var childSize = Mathf.Lerp(min, preferred, t);
                    childSize += flexible * itemFlexibleMultiplier;

                    SetChildAlongAxis(child, axis, pos, childSize);
                    // Advances past the child and one spacing, so the gaps match those counted in
                    // CalcAlongAxis.
                    pos += childSize + Spacing;
                }
            }
        }

        /// <summary>
        /// True when there is no parent or the parent has no ILayoutGroup component.
        /// </summary>
        private bool IsRootLayoutGroup
        {
            get
            {
                var parent = transform.parent;
                if (parent == null)
                {
                    return true;
                }
                return transform.parent.GetComponent(typeof(ILayoutGroup)) == null;
            }
        }

        protected override void OnRectTransformDimensionsChange()
        {
            base.OnRectTransformDimensionsChange();
            // Only root groups react to their own resize; a nested group is sized and rebuilt by
            // its parent group.
            if (IsRootLayoutGroup)
                SetDirty();
        }

        /// <summary>
        /// Unity message sent when children are added, removed or reordered, so the child list and
        /// placement must be rebuilt.
        /// </summary>
        protected virtual void OnTransformChildrenChanged()
        {
            SetDirty();
        }

        /// <summary>
        /// Compares in a null-safe way and skips the rebuild when the value is unchanged.
        /// </summary>
        protected void SetProperty<T>(ref T currentValue, T newValue) where T : class
        {
            if ((currentValue == null && newValue == null) || (currentValue != null && currentValue.Equals(newValue)))
                return;
            currentValue = newValue;
            SetDirty();
        }

        protected void SetStructProperty<T>(ref T currentValue, T newValue) where T : struct
        {
            if (currentValue.Equals(newValue))
                return;
            currentValue = newValue;
            SetDirty();
        }

        public void SetDirty()
        {
            // Inactive or disabled groups are not marked, and OnEnable marks them again once
            // enabled.
            if (!IsActive())
                return;

            LayoutRebuilder.MarkLayoutForRebuild(RectTransform);
        }
    }
}
