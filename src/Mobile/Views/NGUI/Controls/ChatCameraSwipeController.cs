/*
 * Runs a horizontal, paged swipe between chat pages, while vertical drags are passed to a
 * draggable camera that scrolls within the current page. The first drag delta of a gesture fixes
 * its axis in CurrentMove. A horizontal drag places the neighbouring page beside the current one
 * and moves the container, and a release either swipes to the next or previous active page or
 * tweens back. The page index is kept in step with the chat context's current tab in both
 * directions through the ChatTabs list. Each page's vertical scroll offset is saved when leaving
 * it and clamped when it is shown again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.Views.Base.Common.Bindings.Collections;
using Assets.Core.Views.Base.Common.Misc;
using Assets.Core.Views.Base.Common.Swipe;
using Assets.Mobile.ViewModel.Base.Controls.MainScene;
using Assets.Mobile.ViewModel.Base.Managers;
using Assets.Mobile.Views.NGUI.Extensions.Cameras;
using Assets.Mobile.Views.NGUI.Extensions.Swipe;
using UnityEngine;

namespace Assets.Mobile.Views.NGUI.Controls
{
    public class ChatCameraSwipeController : SwipeMoveController
    {
        /// <summary>
        /// Per-page scene references. Position holds the page's vertical offset from the camera and
        /// is null until it is first saved or clamped.
        /// </summary>
        [Serializable]
        public class ChatPage
        {
            public UIWidget Widget;
            public UIWidget Background;
            public UIWidget Constraint;
            public ContextListBinding ContextListBinding;
            /// <summary>
            /// Set by SavePagePosition as widget y minus camera y, and clamped by RefreshContainer
            /// before the page is placed.
            /// </summary>
            [HideInInspector]
            public float? Position;
        }

        /// <summary>
        /// The drag axis locked for the current gesture. None means the next OnDrag delta decides
        /// it, and OnFinishUpdatePosition or a release resets it.
        /// </summary>
        public enum Move
        {
            Horizontal,
            Vertical,
            None
        }

        /// <summary>
        /// A swipe must cover this fraction of the current page width. For a 720-wide page the
        /// threshold is 252.
        /// </summary>
        private const float MinDistanceCoefficient = 0.35f;
        private const float MinTimeResponse = 0.35f;

        public DraggableCamera DraggableCamera;
        public List<ChatPage> Pages;
        public CameraDownSlider DownSlider;
        public UIWidget CommonContainer;
        public int Offset;
        public ChatMessagesReader MessagesReader;

        private SpringPosition _spring;
        private int _currentPageIndex;
        protected Move CurrentMove = Move.None;
        private bool _isDirtyNextContainersPosition;
        private bool _isDirtyPrevContainersPosition;

        /// <summary>
        /// Page index i maps to chat tab ChatTabs[i]. A tab that is not in the list falls back to
        /// the Alliance page.
        /// </summary>
        protected List<int> ChatTabs = new List<int>{0, 1, 2, 3, 4};

        /// <summary>
        /// Only the axis that matches Movement follows the current page's widget, and the other
        /// axis keeps the container's present position. With no pages the result is zero.
        /// </summary>
        protected override Vector3 DestinationPosition
        {
            get
            {
                if (Pages.Count == 0)
                {
                    return Vector3.zero;
                }
                var posX = Movement == SwipeController.Movements.Horizontal 
                    ? Pages[CurrentIndex].Widget.transform.position.x
                    : this.Container.transform.position.x;
                var posY = Movement == SwipeController.Movements.Vertical 
                    ? Pages[CurrentIndex].Widget.transform.position.y
                    : this.Container.transform.position.y;
                return new Vector3(posX, posY);
            }
        }

        /// <summary>
        /// The setter also points MessagesReader at the current page's list, so only that page's
        /// items are scanned. The value must index Pages.
        /// </summary>
        private int CurrentIndex
        {
            get { return _currentPageIndex; }
            set
            {
                _currentPageIndex = value;
                if (MessagesReader)
                {
                    MessagesReader.ItemsContainer = Pages[CurrentIndex].ContextListBinding.gameObject;
                }
            }
        }

        /// <summary>
        /// Subscribes to tab and region changes before the empty-pages check. OnDisable removes
        /// both handlers.
        /// </summary>
        protected override void OnEnabling()
        {
            AppViewModel<MainSceneManager>.Impl.Context.Chat.CurrentTab.OnChange += OnTabChanged;
            AppViewModel<MainSceneManager>.Impl.Context.Chat.RegionalChatLanaguage.OnChange += OnChatRegionChanged;

            if (Pages.Count == 0)
            {
                return;
            }
            base.OnEnabling();
            Movement = SwipeController.Movements.Horizontal;
            InitContainers();

            var chatTab = AppViewModel<MainSceneManager>.Impl.Context.Chat.CurrentTab.Value;
            // Chooses the starting page from the context's tab, using Alliance when the tab has no
            // page.
            this.CurrentIndex = ChatTabs.IndexOf((int) (!ChatTabs.Contains((int) chatTab) ? ChatTab.Alliance : chatTab));

            // Clearing the first page's saved offset makes its next placement snap to the top
            // bound in RefreshContainer.
            if (Pages[0] != null) Pages[0].Position = null;

            RefreshParameters();
            var page = Pages[_currentPageIndex];
            if (page.ContextListBinding)
            {
                page.ContextListBinding.gameObject.SetActive(true);
            }
        }

        protected void InitContainers()
        {
            if (Pages.Count == 0)
            {
                return;
            }
            // Scales the swipe distance threshold from the current page's width.
            MinDistanceResponseValue = Pages[CurrentIndex].Widget.width * MinDistanceCoefficient;
            MinTimeResponseValue = MinTimeResponse;

            if (Tweener)
            {
                // When a tween ends, the tab is checked again one frame later.
                Tweener.SetOnFinished(OnTweenFinish);
            }
        }

        protected void OnDisable()
        {
            // Unsubscribing is skipped when the main scene manager is not initialized.
            if (!AppViewModel<MainSceneManager>.Impl.IsInitialized)
            {
                return;
            }
            AppViewModel<MainSceneManager>.Impl.Context.Chat.CurrentTab.OnChange -= OnTabChanged;
            AppViewModel<MainSceneManager>.Impl.Context.Chat.RegionalChatLanaguage.OnChange -= OnChatRegionChanged;
        }

        public override void OnDrag(Vector2 delta)
        {
            // Drags are ignored while a page tween is running.
            if (Tweener && Tweener.enabled)
            {
                return;
            }
            if (CurrentMove == Move.Vertical)
            {
                SetVerticalMode(true);
            }
            else
            {
                if (CurrentMove == Move.None)
                {
                    // The larger component of the first delta picks the axis, and a tie counts as
                    // vertical. For example, (5, 3) locks Horizontal. The method then runs again
                    // once with the axis set.
                    CurrentMove = Math.Abs(delta.x) > Math.Abs(delta.y) ? Move.Horizontal : Move.Vertical;
                    this.OnDrag(delta);
                    return;
                }
                SetVerticalMode(false);
                // A positive x drag reveals the previous page and a negative one reveals the next
                // page. Each side is placed once per press.
                this.RefreshContainers(delta.x > 0);
                if (!CheckDragAbility(-delta))
                {
                    return;
                }
                // The delta is negated both for the bounds check and for the base move.
                base.OnDrag(-delta);
            }
        }

        /// <summary>
        /// Allows a horizontal drag only if at least two pages are active and the camera x after
        /// the move stays between the previous and next active pages' x. When there is no
        /// neighbour, the current page's x is the bound.
        /// </summary>
        private bool CheckDragAbility(Vector2 delta)
        {
            if (Pages.Count(page => page.Widget.gameObject.activeSelf) <= 1)
            {
                return false;
            }
            
            // Converts the screen-space delta to a world-space delta by subtracting the world
            // point of the screen origin.
            delta = DraggableCamera.GetComponent<Camera>().ScreenToWorldPoint(delta) -
                    DraggableCamera.GetComponent<Camera>().ScreenToWorldPoint(Vector3.zero);

            var position = DraggableCamera.gameObject.transform.position.x + delta.x;
            var maxPosition = (GetNextEnabledPage() ?? Pages[CurrentIndex]).Widget.transform.position.x;
            
            if (position > maxPosition && delta.x > 0f)
            {
                return false;
            }
            var minPosition = (GetPrevEnabledPage() ?? Pages[CurrentIndex]).Widget.transform.position.x;
            if (position < minPosition && delta.x < 0f)
            {
                return false;
            }
            return true;
        }

        public override void OnSwiped(SwipeController.Directions direction)
        {
            // Stores the page's vertical scroll before the index changes, so it can be restored
            // later. Directions other than Right and Left return without tweening.
            this.SavePagePosition();
            switch (direction)
            {
                case SwipeController.Directions.Right:
                    this.SetNextEnabledPageAsCurrent();
                    break;
                case SwipeController.Directions.Left:
                    this.SetPrevEnabledPageAsCurrent();
                    break;
                default:
                    return;
            }
            this.UpdatePosition();
        }

        public override void OnPress(bool isPressed)
        {
            if (Tweener && Tweener.enabled)
            {
                return;
            }
            // Each press marks both neighbours for placing again on the next horizontal drag.
            _isDirtyNextContainersPosition = true;
            _isDirtyPrevContainersPosition = true;
            if (isPressed)
            {
                base.OnPress(isPressed);
            }
            else
            {
                // On release, a swipe that passes CanSwipe changes page. Otherwise, if the locked
                // axis has the same numeric value as Movement, the container tweens back to the
                // current page. Any other case only clears the axis lock.
                if (CanSwipe())
                {
                    OnSwiped(Direction);
                }
                else if ((int) Movement == (int) CurrentMove)
                {
                    UpdatePosition();
                }
                else
                {
                    CurrentMove = Move.None;
                }
            }
        }

        private void OnTweenFinish()
        {
            StartCoroutine(TweenFinishCoroutine());
        }

        /// <summary>
        /// Brings the page in line with the context's tab. Tab changes that arrive during a tween
        /// are skipped here and handled by the call that follows the tween's end.
        /// </summary>
        private void OnTabChanged()
        {
            var chatTab = AppViewModel<MainSceneManager>.Impl.Context.Chat.CurrentTab.Value;

            var currentPageIndex = ChatTabs.IndexOf((int) (!ChatTabs.Contains((int) chatTab) ? ChatTab.Alliance : chatTab));
            if (CurrentIndex == currentPageIndex)
            {
                return;
            }
            // The offset is saved before the tween check, so it is kept even when the switch is
            // postponed.
            this.SavePagePosition();
            if (Tweener && Tweener.enabled)
            {
                return;
            }
            if (Pages.Count > currentPageIndex)
            {
                // Places the target page to the right when its index is higher than the current
                // one and to the left otherwise, then tweens to it.
                RefreshContainer(Pages[currentPageIndex], currentPageIndex > CurrentIndex);
            }
            CurrentIndex = currentPageIndex;
            UpdatePosition();
        }

        private void OnChatRegionChanged()
        {
            DownSlider.Exec();
        }

        private IEnumerator TweenFinishCoroutine()
        {
            yield return null;
            OnTabChanged();
        }

        /// <summary>
        /// Waits until the end of the frame before hiding the other pages and snapping the
        /// container.
        /// </summary>
        private IEnumerator OnFinish()
        {
            yield return new WaitForEndOfFrame();
            RefreshParameters();
        }

        private void RefreshContainers(bool next)
        {
            if (_isDirtyPrevContainersPosition)
            {
                if (next)
                {
                    RefreshContainer(GetPrevEnabledPage(), false);
                    _isDirtyPrevContainersPosition = false;
                }
            }
            if (_isDirtyNextContainersPosition)
            {
                if (!next)
                {
                    RefreshContainer(GetNextEnabledPage(), true);
                    _isDirtyNextContainersPosition = false;
                }
            }
        }

        /// <summary>
        /// Places a page beside the current one. Its vertical offset is clamped between the top
        /// bound (-CameraHeight/2) and the bottom bound (CameraHeight/2 minus the widget height).
        /// The page is then shifted sideways by its width plus twice Offset, and made fully
        /// visible.
        /// </summary>
        private void RefreshContainer(ChatPage page, bool after)
        {
            if (page == null)
            {
                return;
            } 

            var corners = page.Widget.worldCorners;
            // corners[1] and corners[0] are the widget's top-left and bottom-left corners, so this
            // is the lowest allowed offset. With CameraHeight 10 and a widget 30 high, the bounds
            // are -5 and -25: -40 becomes -25, 2 becomes -5 and -12 stays as it is.
            var height = -(corners[1].y - corners[0].y) + DownSlider.Slider.CameraHeight / 2f;
            Vector3 position;
            if (page.Position == null || page.Position >= -DownSlider.Slider.CameraHeight / 2f)
            {
                page.Position = -DownSlider.Slider.CameraHeight / 2f;
            }
            else if(page.Position < height)
            {
                page.Position = height;
            }
            position = new Vector3(Pages[CurrentIndex].Widget.transform.position.x,
                DraggableCamera.GetComponent<Camera>().transform.position.y + page.Position.Value);
            page.Widget.transform.position = position;
            position = page.Widget.transform.localPosition;
            // The world position is set first, so the page starts at the current page's x. The
            // local x shift is applied after it. With width 720 and Offset 20, the page moves 760
            // to the right when after is true.
            position.x = position.x + (after ? 1f : -1f) * (page.Widget.width + (Offset * 2));
            page.Widget.transform.localPosition = position;

            if (page.Widget)
            {
                page.Widget.alpha = 1f;
            }
            if (page.Background)
            {
                page.Background.alpha = 1f;
            }
            if (page.ContextListBinding)
            {
                page.ContextListBinding.gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// Tweens the container in world space when MustUpdate allows it. Otherwise it finishes at
        /// once. Both paths end in OnFinishUpdatePosition.
        /// </summary>
        public override void UpdatePosition()
        {
            if (this.Container != null && this.Tweener != null && MustUpdate())
            {
                this.Tweener.worldSpace = true;
                TweenPosition.Begin(this.Container.gameObject, this.Tweener.duration, this.DestinationPosition, this.Tweener.animationCurve)
                    .AddOnFinished(OnFinishUpdatePosition);
            }
            else
            {
                OnFinishUpdatePosition();
            }
        }

        protected override void OnFinishUpdatePosition()
        {
            CurrentMove = Move.None;
            // The Unity null check stops a coroutine from starting on a destroyed component.
            if (this)
            {
                StartCoroutine(OnFinish());
            }
        }

        /// <summary>
        /// Shows only the current page, passes its list and constraint to the down slider, and
        /// snaps the container to the current page.
        /// </summary>
        private void RefreshParameters()
        {
            if (Pages == null || Pages.Count == 0 || !DownSlider || !DownSlider.Slider)
            {
                return;
            }
            for (var i = 0; i < Pages.Count; i++)
            {
                var page = Pages[i];
                if (page.Widget)
                {
                    page.Widget.alpha = CurrentIndex != i ? 0 : 1;
                }
                if (page.Background)
                {
                    page.Background.alpha = CurrentIndex != i ? 0 : 1;
                }
            }
            var currentPage = Pages[CurrentIndex];
            if (currentPage == null)
            {
                return;
            }
            if (currentPage.ContextListBinding)
            {
                DownSlider.SetNewSettings(currentPage.ContextListBinding, currentPage.Constraint);
            }
            Container.transform.position = DestinationPosition;
        }

        /// <summary>
        /// Records the widget's y relative to the camera, which RefreshContainer reads back later.
        /// </summary>
        private void SavePagePosition()
        {
            var page = Pages[CurrentIndex];
            if (page.Widget)
            {
                page.Position = page.Widget.transform.position.y - DraggableCamera.transform.position.y;
            }
        }

        /// <summary>
        /// Camera dragging is enabled only for vertical drags. For horizontal drags, the camera's
        /// SpringPosition is cached on first use and restricted to the vertical direction.
        /// </summary>
        private void SetVerticalMode(bool isVertical)
        {
            if (!DraggableCamera)
            {
                return;
            }
            DraggableCamera.enabled = isVertical;
            if (isVertical)
            {
                return;
            }
            if (!_spring)
            {
                _spring = DraggableCamera.GetComponent<SpringPosition>();
            }
            if (_spring)
            {
                _spring.DirectionConstraint = SpringPosition.Direction.Vertical;
            }
        }

        /// <summary>
        /// Returns the nearest page after the current one whose widget exists and is active, or
        /// null if there is none.
        /// </summary>
        private ChatPage GetNextEnabledPage()
        {
            for (var i = CurrentIndex + 1; i < Pages.Count; i++)
            {
                var widget = Pages[i].Widget;
                if (widget && widget.gameObject.activeSelf)
                {
                    return Pages[i];
                }
            }
            return null;
        }

        private ChatPage GetPrevEnabledPage()
        {
            for (var i = CurrentIndex - 1; i >= 0; i--)
            {
                var widget = Pages[i].Widget;
                if (widget && widget.gameObject.activeSelf)
                {
                    return Pages[i];
                }
            }
            return null;
        }
        
        /// <summary>
        /// Moves to the nearest active page after the current one and leaves the index unchanged if
        /// there is none. When a tab exists for the new index, it is also pushed to the chat
        /// context.
        /// </summary>
        private void SetNextEnabledPageAsCurrent()
        {
            for (var i = CurrentIndex + 1; i < Pages.Count; i++)
            {
                var widget = Pages[i].Widget;
                if (widget && widget.gameObject.activeSelf)
                {
                    CurrentIndex = i;
                    if (i < ChatTabs.Count)
                    {
                        // CurrentIndex is set first, so an OnTabChanged call for this tab finds
                        // the index already matching and returns.
                        AppViewModel<MainSceneManager>.Impl.Context.Chat.CurrentTab.Set((ChatTab) ChatTabs[i]);
                    }
                    return;
                }
            }
        }

        private void SetPrevEnabledPageAsCurrent()
        {
            for (var i = CurrentIndex - 1; i >= 0; i--)
            {
                var widget = Pages[i].Widget;
                if (widget && widget.gameObject.activeSelf)
                {
                    this.CurrentIndex = i;
                    if (i < this.ChatTabs.Count)
                    {
                        AppViewModel<MainSceneManager>.Impl.Context.Chat.CurrentTab.Set((ChatTab) this.ChatTabs[i]);
                    }
                    return;
                }
            }
        }
    }
}
