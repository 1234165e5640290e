/*
 * Moves a chat camera between side-by-side chat pages, one per entry of ChatTabs, while vertical
 * drags scroll the current page through DraggableCamera. The first drag event of a gesture fixes
 * the axis. A vertical drag hands control to the camera. A horizontal drag places the neighbouring
 * page beside the current one, keeps the move within the enabled pages and passes the converted
 * delta to the base swipe logic. A completed swipe changes _currentPageIndex and the chat's
 * CurrentTab. A tab change from elsewhere arrives through OnTabChanged, which places the target
 * page and animates to it. When a move finishes, all pages except the current one are hidden
 * again.
 */
using Assets.Core.ViewModel;
using Assets.Core.Views.Base.Common;
using Assets.Core.Views.Base.Common.Bindings.Core;
using Assets.Core.Views.UnityUI.Common.Cameras;
using Assets.Core.Views.UnityUI.Common.Swipe;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Mobile.ViewModel.Base.Controls.MainScene;
using Assets.Mobile.ViewModel.Base.Managers;
using UnityEngine;
using UnityEngine.EventSystems;
using System;
using System.Collections;
using System.Collections.Generic;

namespace Assets.Mobile.Views.UnityUI.Controls.Swipe
{
	public class UUIChatCameraSwipeController : UUISwipeMoveController
	{
		[Serializable]
		public class ChatPage
		{
			public CanvasGroup CanvasGroup;
			public RectTransform Rect;
			public RectTransform Constraint;
			public DelayedComponentActivator Activator;

			[HideInInspector]
			public float? Position;
		}

		public enum Move
		{
			Horizontal,
			Vertical,
			None
		}

		/// <summary>
		/// Axis chosen by the first drag event of a gesture; reset to None when a move finishes or
		/// a swipe falls short.
		/// </summary>
		private Move CurrentMove = Move.None;

		public UUIDragCamera DraggableCamera;
		public UUIChatMessagesReader MessagesReader;
		public List<ChatPage> Pages;
		
		private int _currentPageIndex;
		/// <summary>
		/// Set at each drag start, so each neighbouring page is placed at most once per drag.
		/// </summary>
		private bool _isDirtyNextContainersPosition;
		private bool _isDirtyPrevContainersPosition;
		
		/// <summary>
		/// A tab's index in this list is used as its page index in Pages.
		/// </summary>
		protected List<int> ChatTabs = new List<int>
		{
			(int) ChatTab.Alliance,
			(int) ChatTab.Global,
			(int) ChatTab.Country,
			(int) ChatTab.System,
			(int) ChatTab.Regional
		};
		
		protected override void EnableImpl()
		{
			AppViewModel<MainSceneManager>.Impl.Context.Chat.CurrentTab.OnChange += OnTabChanged;
			AppViewModel<MainSceneManager>.Impl.Context.Chat.RegionalChatLanaguage.OnChange += OnChatRegionChanged;
			
			Movement = Movements.Horizontal;
			
			var tab = AppViewModel<MainSceneManager>.Impl.Context.Chat.CurrentTab.Value;
			
			// A tab that is not in the list falls back to Alliance.
			SetCurrentIndex(ChatTabs.IndexOf((int) (ChatTabs.Contains((int) tab) ? tab : ChatTab.Alliance)));
			
			if (Pages[0] != null)
				Pages[0].Position = null;
			
			RefreshParameters();

			var page = Pages[_currentPageIndex];

			if (page != null && page.Activator != null)
			{
				// The current page gets Frames 0 and every other page i gets i + 1, so page 2 gets
				// 3.
				page.Activator.Frames = 0;
				page.Activator.enabled = true;
			}

			for (int i = 0; i < Pages.Count; i++)
			{
				if (Pages[i] == null || Pages[i].Activator == null || i == _currentPageIndex)
					continue;

				Pages[i].Activator.Frames = i + 1;
				Pages[i].Activator.enabled = true;
			}
		}

		protected override void StartImpl()
		{
			base.StartImpl();
			
			Tweener.AddOnFinished(OnTweenFinish, false);
		}

		protected override void DisableImpl()
		{
			if (!AppViewModel<MainSceneManager>.Impl.IsInitialized)
				return;
			
			AppViewModel<MainSceneManager>.Impl.Context.Chat.CurrentTab.OnChange -= OnTabChanged;
			AppViewModel<MainSceneManager>.Impl.Context.Chat.RegionalChatLanaguage.OnChange -= OnChatRegionChanged;
		}

		public override void OnDrag(PointerEventData eventData)
		{
			if (Tweener != null && Tweener.Running)
				Tweener.Stop();
			
			if (CurrentMove == Move.Vertical)
			{
				SetVerticalMode(true);
				return;
			}
			
			if (CurrentMove == Move.None)
			{
				// The first call only picks the axis from the larger delta component, then calls
				// itself again to act on that axis.
				CurrentMove = Math.Abs(eventData.delta.x) > Math.Abs(eventData.delta.y)
					? Move.Horizontal
					: Move.Vertical;

				OnDrag(eventData);
				return;
			}

			SetVerticalMode(false);
			
			// A positive x delta places the previous page on the left; a negative one places the
			// next page on the right.
			RefreshContainers(eventData.delta.x > 0);

			// The check gets the negated delta, matching the -1 passed when the delta is converted
			// below.
			if (!CheckDragAbility(-eventData.delta))
				return;

			eventData.delta = DraggableCamera.ToCameraLocalVector2(eventData.delta, -1, true);

			base.OnDrag(eventData);
		}
		
		public override void OnBeginDrag(PointerEventData eventData)
		{
			if (Tweener != null && Tweener.Running)
				Tweener.Stop();
			
			_isDirtyNextContainersPosition = true;
			_isDirtyPrevContainersPosition = true;
			
			base.OnBeginDrag(eventData);
		}
    
		public override void OnEndDrag(PointerEventData eventData)
		{
			if (CanSwipe())
			{
				OnSwiped(Direction);
			}
			else
			{
				// The two enums are different types, so they are compared as integers. The
				// container moves back only if the gesture followed the swipe axis.
				if ((int) CurrentMove == (int) Movement)
					UpdatePosition();

				CurrentMove = Move.None;
			}
		}

		protected override void OnSwiped(UUISwipeController.Directions direction)
		{
			// Saves the page's vertical offset before leaving it, so the page returns to the same
			// scroll position.
			SavePagePosition();
			
			switch (direction)
			{
				case UUISwipeController.Directions.Right:
					// The index is set before CurrentTab changes, so the OnTabChanged call that
					// follows sees no change and returns.
					SetNextEnabledPageAsCurrent();
					break;
				
				case UUISwipeController.Directions.Left:
					SetPrevEnabledPageAsCurrent();
					break;
				
				default:
					return;
			}
			
			UpdatePosition();
		}

		protected override void OnFinishUpdatePosition()
		{
			CurrentMove = Move.None;

			// Unity's bool check skips the coroutine once the component has been destroyed.
			if (this)
			{
				StartCoroutine(OnFinish());
			}
		}
		
		protected override Vector3 DestinationPosition
		{
			get
			{
				if (Pages.Count == 0)
					return Vector3.zero;

				return new Vector3(
					Movement != Movements.Horizontal
						? Container.transform.position.x
						: DraggableCamera.ToCameraLocal(0, Pages[_currentPageIndex].Rect.localPosition.x, 1),
					Container.transform.localPosition.y,
					Container.position.z);
			}
		}

		protected override float GetMinDistanceForSwipe()
		{
			return DraggableCamera.ToCameraLocal(0, Pages[_currentPageIndex].Rect.rect.width * SwipeDistanceCoefficient, 1);
		}
		
		private bool CheckDragAbility(Vector2 delta)
		{
			// Subtracting the world point of the screen origin turns the screen delta into a
			// world-space distance.
			delta = DraggableCamera.Camera.ScreenToWorldPoint(delta) - DraggableCamera.Camera.ScreenToWorldPoint(Vector3.zero);
			
			float dragPosition = DraggableCamera.Camera.transform.position.x + delta.x;
			
			// When there is no neighbouring page on a side, the current page's own x becomes the
			// limit on that side.
			float leftEdgePosition = (GetNextEnabledPage() ?? Pages[_currentPageIndex]).Rect.position.x;
			
			if (dragPosition > leftEdgePosition && delta.x > 0)
				return false;

			float rightEdgePosition = (GetPrevEnabledPage() ?? Pages[_currentPageIndex]).Rect.position.x;
		
			if (dragPosition < rightEdgePosition && delta.x < 0)
				return false;
			
			return true;
		}

		private void SetVerticalMode(bool isVertical)
		{
			if (!DraggableCamera)
				return;

			DraggableCamera.enabled = isVertical;
		}
		
		private void SetCurrentIndex(int index)
		{
			_currentPageIndex = index;

			if (MessagesReader)
				MessagesReader.ItemsContainer = Pages[_currentPageIndex].Activator.gameObject;
		}
		
		private void OnChatRegionChanged()
		{
		}
		
		private void OnTabChanged()
		{
			var tab = AppViewModel<MainSceneManager>.Impl.Context.Chat.CurrentTab.Value;
			
			int index = ChatTabs.IndexOf((int) (ChatTabs.Contains((int) tab) ? tab : ChatTab.Alliance));
			
			if (_currentPageIndex == index)
				return;

			SavePagePosition();

			// While a tween runs the switch is skipped. OnTweenFinish calls this method again one
			// frame after the tween ends.
			if (Tweener && Tweener.Running)
				return;

			if (Pages.Count > index)
				RefreshContainer(Pages[index], index > _currentPageIndex);
			
			SetCurrentIndex(index);
			
			UpdatePosition();
		}

		private void SetNextEnabledPageAsCurrent()
		{
			for (var i = _currentPageIndex + 1; i < Pages.Count; i++)
			{
				RectTransform rect = Pages[i].Rect;
				
				if (rect && rect.gameObject.activeSelf)
				{
					SetCurrentIndex(i);

					if (i < ChatTabs.Count)
						AppViewModel<MainSceneManager>.Impl.Context.Chat.CurrentTab.Set((ChatTab) ChatTabs[i]);

					return;
				}
			}
		}

		private void SetPrevEnabledPageAsCurrent()
		{
			for (var i = _currentPageIndex - 1; i >= 0; i--)
			{
				RectTransform rect = Pages[i].Rect;

				if (rect && rect.gameObject.activeSelf)
				{
					SetCurrentIndex(i);

					if (i < ChatTabs.Count)
						AppViewModel<MainSceneManager>.Impl.Context.Chat.CurrentTab.Set((ChatTab) ChatTabs[i]);

					return;
				}
			}
		}

		private void SavePagePosition()
		{
			var page = Pages[_currentPageIndex];

			if (page.Rect != null)
				page.Position = page.Rect.position.y - DraggableCamera.transform.position.y;
		}

		private void RefreshParameters()
		{
			if (Pages == null || Pages.Count == 0)
				return;
			
			for (int i = 0; i < Pages.Count; i++)
			{
				ChatPage chatPage = Pages[i];
				
				if (chatPage.CanvasGroup != null)
				{
					chatPage.CanvasGroup.alpha = _currentPageIndex != i ? 0 : 1;
					chatPage.CanvasGroup.blocksRaycasts = _currentPageIndex == i;
				}
			}

			var page = Pages[_currentPageIndex];
			
			if (page == null)
				return;

			DraggableCamera.RectForBounds = page.Constraint;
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

		private void RefreshContainer(ChatPage page, bool after)
		{
			if (page == null)
				return;
			
			// A page that was never saved gets minus the orthographic size as its offset. With
			// orthographicSize 5, its pivot sits 5 units, half the view height, below the camera
			// centre.
			if (!page.Position.HasValue)
				page.Position = -DraggableCamera.Camera.orthographicSize;
			
			var position = Pages[_currentPageIndex].Rect.position;
			var newPosition = new Vector3(position.x, DraggableCamera.Camera.transform.position.y + page.Position.Value);
			
			page.Rect.position = newPosition;
			
			newPosition = page.Rect.localPosition;
			// Shifts the page by one width plus a 24-unit gap, to the right when after is true and
			// to the left otherwise. A 600-wide page moves by 624.
			newPosition.x += (after ? 1 : -1) * (page.Rect.rect.width + 24);
			
			page.Rect.localPosition = newPosition;
			page.CanvasGroup.alpha = 1;
			page.CanvasGroup.blocksRaycasts = true;
		}

		/// <summary>
		/// Returns the first page after the current one whose Rect is active, or null if there is
		/// none.
		/// </summary>
		private ChatPage GetNextEnabledPage()
		{
			for (var i = _currentPageIndex + 1; i < Pages.Count; i++)
			{
				var rect = Pages[i].Rect;

				if (rect != null && rect.gameObject.activeSelf)
				{
					return Pages[i];
				}
			}
			
			return null;
		}

		private ChatPage GetPrevEnabledPage()
		{
			for (var i = _currentPageIndex - 1; i >= 0; i--)
			{
				var rect = Pages[i].Rect;

				if (rect != null && rect.gameObject.activeSelf)
				{
					return Pages[i];
				}
			}
			
			return null;
		}

		private void OnTweenFinish()
		{
			StartCoroutine(TweenFinishCoroutine());
		}
		
		private IEnumerator TweenFinishCoroutine()
		{
			yield return null;
			
			OnTabChanged();
		}
		
		private IEnumerator OnFinish()
		{
			// Waits until the end of the frame before hiding the other pages again.
			yield return new WaitForEndOfFrame();

			RefreshParameters();
		}
	}
}
