/*
 * Scrolls a ScrollView so that the list item chosen by a one-based integer property comes to the
 * top once the layout has repositioned. OnChange records the new zero-based index and toggles that
 * item's open state in _itemsState. It can also close the previously chosen item. The layout's
 * reposition event then starts StartMoveRelative, which waits a few frames, measures the item's
 * offset, and scrolls only if the item is now open. A reposition with no index change toggles the
 * current item again, so tapping the same item opens and closes it. _layoutRepositionApply blocks
 * further repositions until the running move coroutine finishes.
 */
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.Views.Base.Common.Bindings.Collections;
using Assets.Core.Views.Base.Common.Bindings.Core;
using Assets.Mobile.Views.NGUI.Extensions.Layouts;
using Assets.Mobile.Views.NGUI.Extensions.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Mobile.Views.NGUI.Extensions.Bindings.UI
{
    [AddComponentMenu("Braredex/Binding/ScrollToPositionBinding")]
    [Serializable]
    public class ScrollToPositionBinding : Binding
    {
        private const int FrameDelay = 3; // Задержка между последним событием LayoutReposition и началом пееремещения списка.
        private const int MoveFrame = 5;  // Время перемещения списка к элементу.

        public ScrollView Scroll;
        public ContextListBinding Items;
        public BaseLayout Layout;
        public IntProperty ItemIndex;
        public bool OnlyOneItemOpen;
        public bool ScrollSmoothly;

        /// <summary>
        /// Zero-based index of the chosen item; -1 means nothing has been chosen yet, and
        /// LayoutReposition ignores events in that state.
        /// </summary>
        private int _index = -1;
        private int _indexPrev = -1;
        
        private float _offsetY;
        private float _offsetYTween;
        private float _moveVelocity;
        
        private bool _indexChanged;
        /// <summary>
        /// False while StartMoveRelative is running, so repositions during the delay or the move do
        /// not start a second coroutine.
        /// </summary>
        private bool _layoutRepositionApply = true;

        /// <summary>
        /// Open or closed state per item index; an index missing from the map reads as closed
        /// through TryGetValue.
        /// </summary>
        private Dictionary<int, bool> _itemsState;
        private IEnumerator _moveEnumerator;

        protected override void Bind()
        {
            // If the path does not resolve to an IntProperty, neither event is subscribed and the
            // binding stays inert.
            ItemIndex = FindProperty(Path) as IntProperty;
            if (ItemIndex == null)
            {
                return;
            }

            _itemsState = new Dictionary<int, bool>();
            ItemIndex.OnChange += OnChange;
            Layout.OnRepostion += LayoutReposition;
        }

        private void LayoutReposition()
        {
            if (!_layoutRepositionApply || _index == -1)
            {
                return;
            }

            // When OnChange has already toggled state for a new index, the toggle here is skipped,
            // so the state flips only once per selection.
            if (!_indexChanged)
            {
                if (OnlyOneItemOpen && _indexPrev != _index)
                {
                    _itemsState[_indexPrev] = false;
                }
                else
                {
                    _offsetYTween = 0f;
                }
                _indexPrev = _index;
                
                bool itemState;
                _itemsState.TryGetValue(_index, out itemState);
                _itemsState[_index] = !itemState;
            }

            _moveEnumerator = StartMoveRelative();
            StartCoroutine(_moveEnumerator);
            _layoutRepositionApply = false;
        }
        
        private IEnumerator StartMoveRelative()
        {
            // The wait of FrameDelay frames lets the repositioned layout settle before the item's
            // position is read.
            Scroll.ResetOnNextFrame();
            for (var i = 0; i < FrameDelay; i++)
            {
                yield return null;
            }
            _moveEnumerator = null;
            
            var item = Items.GetItemByIndex(_index);
            var itemWidget = item.GetComponent<UIWidget>();

            _offsetY = Math.Abs(itemWidget.transform.localPosition.y);
            // An item still at y near zero gets an estimate from its index times its height; for
            // example, index 4 with height 80 gives 320.
            if (_offsetY < 1d)
            {
                _offsetY = _index * itemWidget.height;
            }

            // Reduces the offset when the items from _index to the end are shorter than the panel,
            // so the list is not pulled past its end.
            CorrectPositionOffset();

            // Splits the distance into steps: with index 2 and offset 320 the step is 320/5 = 64,
            // and with index 10 and offset 800 it is 80.
            _moveVelocity = _index < MoveFrame 
                ? _offsetY / MoveFrame
                : _offsetY / _index;

            bool itemState;
            _itemsState.TryGetValue(_index, out itemState);
            // The list scrolls only when the chosen item ended up open and there is a positive
            // distance to cover.
            if (itemState && _offsetY > 0f)
            {
                if (ScrollSmoothly)
                    MoveSmoothly();
                else
                    Scroll.MoveRelative(new Vector3(0f, _offsetY, 0f));
            }

            if (_indexChanged)
            {
                _indexChanged = false;
            }
            _layoutRepositionApply = true;
        }

        private void CorrectPositionOffset()
        {
            float totalListHeight = 0;
            var itemsCount = Items.Count;
            for (var i = _index; i < itemsCount; i++)
            {
                var item = Items.GetItemByIndex(i).GetComponent<UIWidget>();
                totalListHeight += item != null 
                    ? item.height 
                    : 0;
            }
            
            var scrollViewHeight = Scroll.panel.height;
            if (totalListHeight < scrollViewHeight)
            {
                // For example, a 600-high panel with 400 of items remaining lowers the offset by
                // 200.
                _offsetY -= scrollViewHeight - totalListHeight;
            }
        }

        /// <summary>
        /// Adds one step to the running total and schedules the next frame's move; the move
        /// coroutine calls back here until the total reaches the offset.
        /// </summary>
        private void MoveSmoothly()
        {
            _offsetYTween += _moveVelocity;
            StartCoroutine(MoveSmoothlyStart());
        }

        private IEnumerator MoveSmoothlyStart()
        {
            yield return null; 
            Scroll.MoveRelative(new Vector3(0, _moveVelocity, 0));

            // Rounding both values up stops the loop on whole units; an offset of 320 in steps of
            // 64 moves five times.
            var offsetY = Math.Ceiling(_offsetY);
            var offsetYTween = Math.Ceiling(_offsetYTween);
            if (offsetY > offsetYTween)
            {
                MoveSmoothly();
            }
        }

        protected override void OnChange()
        {
            // A value of -1 resets all item states and offsets; a value of 0 is ignored.
            if ((int)ItemIndex == -1)
            {
                ClearValues();
                return;
            }
            if ((int)ItemIndex == 0)
            {
                return;
            }

            _indexPrev = _index;
            if (OnlyOneItemOpen)
            {
                // With OnlyOneItemOpen, the previously chosen item is marked closed before the new
                // one toggles.
                _itemsState[_indexPrev] = false;
            }
            // The property is one-based, so a value of 3 selects the item at index 2.
            _index = ItemIndex.Value - 1;
            _indexChanged = true;
            
            _offsetYTween = 0f;

            bool isOpen;
            _itemsState.TryGetValue(_index, out isOpen);

            _itemsState[_index] = !isOpen; 
        }

        /// <summary>
        /// Sets both indices to 0, so later repositions act on the first item and are not blocked
        /// by the -1 check.
        /// </summary>
        private void ClearValues()
        {
            _itemsState.Clear();
            _index = 0;
            _indexPrev = 0;
            _offsetYTween = 0f;
        }
    }
}
