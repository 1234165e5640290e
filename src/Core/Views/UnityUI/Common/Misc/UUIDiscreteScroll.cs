/*
 * Runs a looping vertical picker. The user drags the Container, the drop snaps to the nearest item
 * step with a tween, and when the tween ends the children are rotated and the Container jumps back
 * to its centre position. _currentDifference carries the pending rotation to SetNewSiblingsOrder,
 * which applies it and zeroes it. _overallOffset accumulates every rotation so GetCurrentIndex can
 * report the selected item. OnDragFinished fires after each snap, but not after SetIndex.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Assets.Core.Views.Base.Common.Animations.Tweeners;
using Assets.Core.Views.UnityUI.Common.Swipe;
using Assets.Core.Views.UnityUI.Common.Animations.Tweeners;

namespace Assets.Core.Views.UnityUI.Common.Misc
{
	public class UUIDiscreteScroll : MonoBehaviour, IDragReceiver
    {
        public event Action<int> OnDragFinished;
        public RectTransform Container;
        public UUITweenPosition Tween;

        /// <summary>
        /// The centre slot, childCount / 2. It doubles as the init flag, so with a single child it
        /// stays 0 and initialisation repeats without effect.
        /// </summary>
        private int _defaultOffset;
        private int _overallOffset;
        private int _currentDifference;
        private HorizontalOrVerticalLayoutGroup _cachedLayout;

        protected void Start()
        {
            if (Tween != null)
            {
                Tween.ResetOnDisable = false;
                Tween.AddOnFinished(RaiseOnDragFinished);
            }
            SetPosition (0, true);
        }

        public void SetIndex(int? index)
        {
            if (index.HasValue)
            {
                // Applies the offset from the current index as an immediate rotation, with no
                // tween: going from index 1 to index 3 moves two children from front to back.
                SetPosition(index.Value - GetCurrentIndex(), true);
            }
        }

        private void SetPosition(int? offset, bool immediately = false)
        {
            if (Container.transform.childCount == 0)
            {
                return;
            }
            InitOffsetsIfNeed();

            if (!immediately)
            {
                var vertStep = GetVerticalStep();
                var posY = Container.localPosition.y;
                // Snaps to the nearest step from the current y. With step 110 and y 330, needPos
                // is 3; with a default offset of 2 the difference is +1, which RaiseOnDragFinished
                // rotates after the tween.
                var needPos = Mathf.RoundToInt(posY / vertStep);
                _currentDifference = needPos - _defaultOffset;
                _overallOffset += _currentDifference;

                Tween.Play(Container.localPosition, new Vector3() {y = needPos * vertStep});
            }
            else
            {
                SetContainerInDefaultPosition();
                if (offset.HasValue && offset.Value != 0)
                {
                    _currentDifference = offset.Value;
                    _overallOffset += _currentDifference;
                    SetNewSiblingsOrder();
                }
            }
        }

        #region IDragReceiver implementation
        public void OnBeginDrag(PointerEventData eventData)
        {

        }

        public void OnEndDrag(PointerEventData eventData)
        {
            if (Tween.Running)
            {
                return;
            }
            SetPosition(0);
        }

        public void OnDrag(PointerEventData eventData)
        {
            if (Tween.Running)
            {
                return;
            }
            var position = Container.localPosition;
            position.y += eventData.delta.y;
            Container.localPosition = position;
        }
        #endregion

        private void InitOffsetsIfNeed()
        {
            if (_defaultOffset != 0)
            {
                return;
            }
            // Moves the last _defaultOffset children to the front so the original first child sits
            // in the centre slot: [0,1,2,3,4] becomes [3,4,0,1,2].
            _defaultOffset = Container.transform.childCount / 2;
            _overallOffset = _defaultOffset;
            _currentDifference = -_defaultOffset;
            SetNewSiblingsOrder();
        }

        private void SetNewSiblingsOrder()
        {
            if (_currentDifference > 0)
            {
                for (int i = 0; i < _currentDifference; i ++)
                {
                    Container.transform.GetChild(0).SetAsLastSibling();
                }
            }
            else
            {
                for (int i = 0; i > _currentDifference; i--)
                {
                    Container.transform.GetChild(Container.transform.childCount - 1).SetAsFirstSibling();
                }
            }
            _currentDifference = 0;
        }

        private float GetVerticalStep()
        {
            var spacing = 0f;
            if (_cachedLayout == null)
            {
                _cachedLayout = Container.GetComponent<HorizontalOrVerticalLayoutGroup>();
            }
            if (_cachedLayout != null)
            {
                spacing = _cachedLayout.spacing;
            }
            // When the container height covers n items and n - 1 gaps, adding one spacing and
            // dividing by n gives the item pitch. For example, 5 items of 100 with spacing 10 give
            // (540 + 10) / 5 = 110.
            return (Container.rect.height + spacing)/ Container.transform.childCount;
        }

        private void SetContainerInDefaultPosition()
        {
            Container.localPosition = new Vector3 (){ y = _defaultOffset * GetVerticalStep() };
        }

        private int GetCurrentIndex()
        {
            var res = _overallOffset - _defaultOffset;
            if (res >= 0)
            {
                res = res % Container.transform.childCount;
            }
            else
            {
                // C# % keeps the dividend's sign, so negative offsets are wrapped by hand: with 5
                // children, -1 gives 4 and -5 gives 0.
                res = Container.transform.childCount- 1 + ((res + 1) % Container.transform.childCount);
            }
            return res;
        }

        private void RaiseOnDragFinished()
        {
            // Children are rotated before the Container is reset to the centre position, so the
            // next drag starts from the centre with the new order.
            SetNewSiblingsOrder();
            SetContainerInDefaultPosition();
            if (OnDragFinished != null)
            {
                OnDragFinished(GetCurrentIndex());
            }
        }
    }
}
