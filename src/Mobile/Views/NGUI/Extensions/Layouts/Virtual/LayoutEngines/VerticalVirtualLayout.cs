/*
 * Keeps a vertical window of item controls around a data index, creating only enough to fill the
 * panel plus a few extra, and recycles them as the content scrolls. StartLayout fills outward from
 * the start index, one step on each side in turn, and OnContentMoved adds at most one control at
 * the leading edge per call and drops hidden ones at the trailing edge. Controls are ordered
 * bottom (First) to top (Last), with y growing upward from 0 at the container's bottom, and
 * _addedElementsIndexes holds their data indexes in the same order. The y shift returned to the
 * caller keeps the visible controls from jumping.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Mobile.Views.NGUI.Extensions.Layouts.Virtual.LayoutEngines
{
    public class VerticalVirtualLayout<T> : LayoutBase<T> where T : class
    {
        /// <summary>
        /// 1 for Natural and -1 for Reverse; it is added to the bottom-most index to get the next
        /// one below, and its sign decides the side in IsToBottom.
        /// </summary>
        private int _nextIndex;
        /// <summary>
        /// Set when SetElementsOffset stretched Height to the panel; while it is true, item resizes
        /// do not grow Height.
        /// </summary>
        private bool _heighForcedFitToPanel;

        private readonly LinkedList<T> _addedElements = new LinkedList<T>();
        private readonly LinkedList<int> _addedElementsIndexes = new LinkedList<int>();

        public int FirstIndex
        {
            get { return _addedElementsIndexes.Count <= 0 ? 0 : _addedElementsIndexes.First.Value; }
        }

        /// <summary>
        /// Returns every control to the provider and zeroes the measured size.
        /// </summary>
        public override void Clear()
        {
            LinkedListNode<T> node;
            while ((node = _addedElements.First) != null)
            {
                Provider.RemoveControl(node.Value);
                _addedElements.RemoveFirst();
            }
            _addedElementsIndexes.Clear();
            Height = 0f;
            Width = 0f;
        }

        public override void StartLayout(int index)
        {
            Clear();
            InitIndexOffsets();
            IndexCurrent = IndexEnd = IndexStart = index;

            var currRadius = 0;
            bool reversed = false;
            bool wasReversed = false;
            var amountOfExtraCreatedItems = 0;
            var amountZeroBuildes = 0;

            // Two failures in a row mean the indexes on both sides are out of range; one failure
            // only means one side has run out while the other may still succeed.
            while (amountZeroBuildes < 2)
            {
                var itemIndex = index + currRadius;
                var widget = AddControl(itemIndex, IsToBottom(currRadius));
                
                if (widget != null)
                {
                    amountZeroBuildes = 0;

                    if (reversed) 
                        amountOfExtraCreatedItems++;
                    
                    if (Height >= DesiredSize.y) 
                        reversed = true;
                    
                    // With 2 extra items, a 100-unit panel, 30-unit items and start index 5:
                    // indexes 5, 6 and 4 reach 90, 7 reaches 120 and sets reversed, then 3 and 8
                    // count as extras and the loop stops with six controls. With zero extras it
                    // stops on the control that fills the panel.
                    if (reversed && amountOfExtraCreatedItems >= Provider.GetAmountOfExtraItems())
                        break;
                }
                else
                {
                    amountZeroBuildes++;
                    // The first failure after the panel fills counts as one extra, once only, so a
                    // side that has run out does not stall the count.
                    if (reversed && !wasReversed)
                    {
                        wasReversed = true;
                        amountOfExtraCreatedItems++;
                    }
                }
                // Radius runs 0, 1, -1, 2, -2, 3, and so on.
                currRadius = currRadius <= 0 ? -1*currRadius+1 : -1*currRadius;
            }
            if (Provider.FitContainerToPanel)
            {
                SetElementsOffset();
            }
        }

        /// <summary>
        /// When the content is shorter than the panel, stretches Height to the panel and raises
        /// every control by the difference so the items sit against the top.
        /// </summary>
        public void SetElementsOffset()
        {
            var offset = DesiredSize.y - Height;

            _heighForcedFitToPanel = offset > 0;
            
            if (!_heighForcedFitToPanel)
            {
                return;
            }

            Height = DesiredSize.y; ;
            foreach (var element in _addedElements)
            {
                var localOffset = new Vector3(0, offset, 0);
                Provider.SetControlPositionOffset(element, localOffset);
            }
        }

        /// <summary>
        /// Keeps the resized item's bottom edge in place, raises the controls above it by the
        /// change and returns the change so the caller can adjust the container.
        /// </summary>
        public override Vector2 OnItemSizeChanged(T item, Vector3 sizeDelta)
        {
            var itemNode = _addedElements.Find(item);
            if (itemNode == null)
            {
                return Vector2.zero;
            }

            // GetControlPosition measures with the new size, so if the transform did not move, the
            // bottom edge reads sizeDelta.y*pivot.y lower; adding offsetY restores it. With pivot
            // 0.5 and growth 20 it reads 10 low and gets 10 back.
            var delta = Provider.GetControlPivotOffset(item);
            var offsetY = sizeDelta.y*delta.y;

            var itemPos = Provider.GetControlPosition(item);
            itemPos.y += offsetY;
            Provider.SetControlPosition(item, itemPos);

            // Later nodes sit higher and move by a net sizeDelta.y; earlier nodes below get
            // offsetY minus the same term, which is zero, so they stay.
            for (var next = itemNode.Next; next != null; next = next.Next)
            {
                var nextItemPos = Provider.GetControlPosition(next.Value);
                Provider.SetControlPosition(next.Value, new Vector3(nextItemPos.x,
                    nextItemPos.y + offsetY + sizeDelta.y - sizeDelta.y*delta.y, nextItemPos.z));
            }

            for (var previous = itemNode.Previous; previous != null; previous = previous.Previous)
            {
                var prevItemPos = Provider.GetControlPosition(previous.Value);
                Provider.SetControlPosition(previous.Value, new Vector3(prevItemPos.x,
                    prevItemPos.y + offsetY - sizeDelta.y*delta.y, prevItemPos.z));
            }
            if (!_heighForcedFitToPanel)
            {
                Height += sizeDelta.y;
            }

            return new Vector2(0f, sizeDelta.y);
        }
        
        /// <summary>
        /// Non-negative radius means bottom in Natural, non-positive in Reverse; radius 0 is bottom
        /// in both.
        /// </summary>
        private bool IsToBottom(int radius)
        {
            return _nextIndex*radius >=0;
        }

        private void InitIndexOffsets()
        {
            switch (FillType)
            {
                case ControlsFillType.Natural:
                    _nextIndex = 1;
                    break;
                case ControlsFillType.Reverse:
                    _nextIndex = -1;
                    break;
            }
        }

        /// <summary>
        /// Stacks the provider's control at the top (at the current Height) or at the bottom (at 0,
        /// pushing all others up); returns null and changes nothing when the provider has none for
        /// toIndex.
        /// </summary>
        private T AddControl(int toIndex, bool toBottom)
        {
            var newControl = Provider.AddControl(toIndex);
            if (newControl != null)
            {
                Provider.SetControlPosition(newControl, new Vector3(0, !toBottom ? Height : 0, 0));
                
                var controlSize = Provider.GetControlSize(newControl);
                Height += controlSize.y;
                Width = Math.Max(controlSize.x, Width);

                if (toBottom)
                {
                    foreach (var control in _addedElements)
                    {
                        ShiftControlPos(control, new Vector2(0, controlSize.y));
                    }
                }

                if (toBottom == false)
                {
                    SetStartIndex(toIndex);
                    _addedElements.AddLast(newControl);
                    _addedElementsIndexes.AddLast(toIndex);
                }
                else
                {
                    SetEndIndex(toIndex);
                    _addedElements.AddFirst(newControl);
                    _addedElementsIndexes.AddFirst(toIndex);
                }
            }
            return newControl;
        }

        /// <summary>
        /// Nothing sits above the top control, so no positions change.
        /// </summary>
        private void RemoveTopControl()
        {
            var lastControl = _addedElements.Last.Value;
            Height -= Provider.GetControlSize(lastControl).y;
            _addedElements.RemoveLast();
            _addedElementsIndexes.RemoveLast();
            SetStartIndex(_addedElementsIndexes.Count <= 0 ? 0 : _addedElementsIndexes.Last.Value);
            Provider.RemoveControl(lastControl);
        }

        /// <summary>
        /// Lowers the remaining controls by the removed height and returns it so the caller can
        /// raise the content by the same amount.
        /// </summary>
        private float RemoveBotControl()
        {
            var firstControl = _addedElements.First.Value;
            var controlHeight = Provider.GetControlSize(firstControl).y;
            Height -= controlHeight;
            _addedElements.RemoveFirst();
            _addedElementsIndexes.RemoveFirst();

            foreach (var control in _addedElements)
            {
                var pos = Provider.GetControlPosition(control);
                pos.y -= controlHeight;
                Provider.SetControlPosition(control, pos);
            }

            SetEndIndex(_addedElementsIndexes.Count <= 0? 0:_addedElementsIndexes.First.Value);
            Provider.RemoveControl(firstControl);
            return controlHeight;
        }

        private void ShiftControlPos(T control, Vector2 p)
        {
            var pos = Provider.GetControlPosition(control);
            pos.x += p.x;
            pos.y += p.y;
            Provider.SetControlPosition(control, pos);
        }

        /// <summary>
        /// Moves under one unit are ignored.
        /// </summary>
        public override Vector2 OnContentMoved(Vector3 offset)
        {
            if (Math.Abs(offset.y) < 1f || _addedElements.Count == 0)
            {
                return default(Vector2);
            }

            var objectsShift = 0f;
            if (!IsOffsetFromStartToEnd(offset))
            {
                var isfirstVisible = Provider.IsControlVisible(_addedElements.First.Value);
                var endNode = _addedElements.Last;
                var lastDisplayed = 0;
                while (endNode != null && !Provider.IsControlVisible(endNode.Value))
                {
                    endNode = endNode.Previous;
                    lastDisplayed++;
                }
                // AddControl at the bottom pushes everything up by the new height, so the content
                // is shifted down by the same amount.
                if (isfirstVisible)
                {
                    var addedControl = AddControl(_addedElementsIndexes.First.Value + _nextIndex, true);
                    if (addedControl != null)
                    {
                        objectsShift = -Provider.GetControlSize(addedControl).y;
                    }
                }
                    
                
                // Keeps one hidden top control as a buffer; with three hidden, two are removed.
                for (int i = lastDisplayed; i > 1; i--)
                {
                    RemoveTopControl();
                }
            }
            else
            {
                if (Provider.IsControlVisible(_addedElements.Last.Value))
                {
                    AddControl(_addedElementsIndexes.Last.Value - _nextIndex, false);
                }
                
                var firstNode = _addedElements.First;
                var firstDisplayed = 0;
                while (firstNode != null && !Provider.IsControlVisible(firstNode.Value))
                {
                    firstNode = firstNode.Next;
                    firstDisplayed++;
                }

                // Keeps one hidden bottom control; the summed heights raise the content back after
                // each removal lowered the rest.
                for (int i = firstDisplayed; i>1; i--)
                {
                    objectsShift += RemoveBotControl();
                }
            }
            
            return new Vector2(0f, objectsShift);
        }

        /// <summary>
        /// The top of the stack holds the lowest index in Natural order and the highest in Reverse,
        /// so it maps to IndexStart or IndexEnd.
        /// </summary>
        private void SetStartIndex(int index)
        {
            switch (FillType)
            {
                case ControlsFillType.Natural:
                    IndexStart = index;
                    break;
                case ControlsFillType.Reverse:
                    IndexEnd = index;
                    break;
            }
        }

        private void SetEndIndex(int index)
        {
            switch (FillType)
            {
                case ControlsFillType.Natural:
                    IndexEnd = index;
                    break;
                case ControlsFillType.Reverse:
                    IndexStart = index;
                    break;
            }
        }

        /// <summary>
        /// Negative y selects the branch in OnContentMoved that grows the top and trims the bottom.
        /// </summary>
        public override bool IsOffsetFromStartToEnd(Vector3 offset)
        {
            return offset.y < 0f;
        }
    }
}
