/*
 * Pages a horizontal swipe strip: the active children of LayoutTransform are the pages, and the
 * selected page sets where the inherited move logic places the container. The page list is rebuilt
 * from the hierarchy on each position update. A swipe steps the selection by one and repositions
 * before the base class raises its event, so subscribers already see the new SelectedItem.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Core.Views.UnityUI.Common.Swipe
{
    public class UUIMultiSwipeMoveController : UUISwipeMoveController, ILayoutController
    {
        public Transform LayoutTransform;
        private readonly List<RectTransform> _items = new List<RectTransform>();
        private int _selectedItem;

        public void SetActiveElement(int index)
        {
            SelectedItem = index;
            UpdatePosition();
        }

        public void SetLayoutHorizontal()
        {
            UpdatePosition();
        }

        public void SetLayoutVertical()
        {
            UpdatePosition();
        }

        /// <summary>
        /// Refreshing first means children shown or hidden since the last call shift the page
        /// indices; with no pages the container is left where it is.
        /// </summary>
        public override void UpdatePosition()
        {
            CollectChildren();

            if (_items.Count > 0)
                base.UpdatePosition();
        }

        protected override void OnSwiped(Directions direction)
        {
            switch (direction)
            {
                case Directions.Left:
                    // Dragging left reads as Left, which brings in the next page; the setter stops
                    // at the last one.
                    SelectedItem++;
                    break;
                case Directions.Right:
                    SelectedItem--;
                    break;
            }

            UpdatePosition();

            base.OnSwiped(direction);
        }

        protected override void StartImpl()
        {
            base.StartImpl();

            if (LayoutTransform == null)
            {
                throw new System.NullReferenceException("Layout not found");
            }

            CollectChildren();
        }

        protected override Vector3 DestinationPosition
        {
            get
            {
                if (_items.Count == 0)
                    return Vector3.zero;

                // Negating the page's local x brings that page to the container's origin: a page
                // at x 1200 gives a destination x of -1200.
                return new Vector3(-_items[SelectedItem].localPosition.x, 0f);
            }
        }

        protected override float GetMinDistanceForSwipe()
        {
            if (_items.Count == 0)
                return float.MaxValue;

            // E.g. a page 800 wide with a coefficient of 0.25 needs a drag of more than 200 units.
            return _items[SelectedItem].rect.width*SwipeDistanceCoefficient;
        }

        /// <summary>
        /// Clamped on both read and write, because the list can shrink after a value was stored:
        /// with 3 pages, 5 becomes 2 and -1 becomes 0. With no pages, writes are ignored and reads
        /// give 0.
        /// </summary>
        public int SelectedItem
        {
            get
            {
                if (_items.Count == 0)
                    return 0;

                if (_selectedItem >= _items.Count)
                    return _items.Count - 1;

                return _selectedItem >= 0 ? _selectedItem : 0;
            }
            set 
            {
                if (_items.Count == 0)
                    return;

                if (value >= _items.Count)
                    value = _items.Count - 1;

                _selectedItem = value >= 0 ? value : 0;
            }
        }

        private IEnumerable<RectTransform> GetChildren()
        {
            foreach (Transform child in LayoutTransform)
                if (child.gameObject.activeSelf)
                    yield return child.GetComponent<RectTransform>();
        }

        private void CollectChildren()
        {
            _items.Clear();
            _items.AddRange(GetChildren());
        }
    }
}
