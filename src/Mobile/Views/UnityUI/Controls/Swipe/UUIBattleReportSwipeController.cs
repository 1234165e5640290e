/*
 * Swipes between battle reports by sliding a container over a snapshot of the current report. When
 * a mostly horizontal drag starts in a permitted direction, the swipe camera renders once into a
 * texture shown by a RawImage. The container then moves one width to the side, and the
 * neighbouring report opens in it. A completed swipe slides the container to the origin. An
 * incomplete swipe slides it back and opens the opposite report to undo the change.
 */
using System;
using Assets.Core.Views.Base.Common.Bindings;
using Assets.Core.Views.Base.Common.Bindings.Commands;
using Assets.Core.Views.Base.Common.Bindings.Core;
using Assets.Core.Views.UnityUI.Bindings;
using Assets.Core.Views.UnityUI.Common.Swipe;
using Assets.Core.ViewModel.Common.Contextes;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;


namespace Assets.Mobile.Views.UnityUI.Controls.Swipe
{
	public class UUIBattleReportSwipeController : UUISwipeMoveController
	{
		public UUIOnClickBinding OpenNextReportBinding;
		public UUIOnClickBinding OpenPrevReportBinding;

		public BooleanValueProvider CanShowNextReport;
		public BooleanValueProvider CanShowPrevReport;

		public Core.Views.UnityUI.Common.Cameras.UUIDragCamera SwipeCamera;

		public RawImage Texture;

		private RectTransform _movable;
		private RenderTexture _renderTexture;
		private Vector3 _positionForReturn;
		private Action _swipeNotCompletedCallback;
		private IClick _next;
		private IClick _prev;
		/// <summary>
		/// Set only when a drag passed the checks in OnBeginDrag, so OnDrag ignores drags that were
		/// rejected.
		/// </summary>
		private bool _dragInited = false;

		protected override Vector3 DestinationPosition
		{
			get { return _positionForReturn; }
		}

		protected override void EnableImpl()
		{
            Container.localPosition = Vector3.zero;
            Container.transform.SetAsLastSibling();
			_positionForReturn = Vector3.zero;
		}

        protected override void StartImpl()
        {
            _next = OpenNextReportBinding;
            _prev = OpenPrevReportBinding;
            // Screen-sized snapshot target with no depth buffer, released in OnDestroy.
            _renderTexture = new RenderTexture(Screen.width, Screen.height, 0);
            ResetTexture();
            _movable = Container.GetComponent<RectTransform>();

            Tweener.AddOnFinished(OnFinishUpdatePosition, false);
        }

		public override void OnBeginDrag(PointerEventData eventData)
		{
			if (Tweener != null && Tweener.Running) return;

			// A negative x delta is a drag to the left and opens the previous report. Drags with
			// more vertical than horizontal motion are ignored.
			if (!CheckDragAbility(eventData.delta.x < 0) ||
				Math.Abs(eventData.delta.x) < Math.Abs(eventData.delta.y)) return;

			HandleDragBeginning(eventData.delta.x < 0);

			base.OnBeginDrag(eventData);
		}

		public override void OnDrag(PointerEventData eventData)
		{
			if (Tweener != null && Tweener.Running) return;

			if (!_dragInited) return;

			// Scales the pointer delta down by the camera's factor, so a factor of 2 moves the
			// container half as far as the pointer.
			eventData.delta /= SwipeCamera.ScaleFactor;

			base.OnDrag(eventData);
		}

		public override void OnEndDrag(PointerEventData eventData)
		{
			if (Tweener != null && Tweener.Running) return;

			if (CanSwipe())
			{
				OnSwiped(Direction);
			}
			else
			{
				UpdatePosition();
				if (_swipeNotCompletedCallback != null) _swipeNotCompletedCallback();
			}

			_dragInited = false;
			_swipeNotCompletedCallback = null;
		}

		protected override void OnFinishUpdatePosition()
		{
			_positionForReturn = Vector3.zero;

			base.OnFinishUpdatePosition();

			ResetTexture();
		}

		protected override void OnSwiped(UUISwipeController.Directions direction)
		{
			_positionForReturn = Vector3.zero;

			UpdatePosition();
		}

		protected override float GetMinDistanceForSwipe()
		{
			// A swipe needs the container width times the coefficient, e.g. 1080 × 0.3 = 324
			// units.
			return _movable.rect.width * SwipeDistanceCoefficient;
		}

		private void HandleDragBeginning(bool prev)
		{
			// Renders one frame into the texture and then detaches it, so the camera draws to the
			// screen again afterwards.
			SwipeCamera.Camera.targetTexture = _renderTexture;
			SwipeCamera.Camera.Render();
			SwipeCamera.Camera.targetTexture = null;

			Texture.texture = _renderTexture;
			Texture.gameObject.SetActive(true);

			RefreshPage(prev);

			_dragInited = true;
		}

		protected void OnDestroy()
		{
			DestroyImmediate(_renderTexture);
		}

		private void ResetTexture()
		{
            Texture.gameObject.SetActive(false);
		}

		private void RefreshPage(bool prev)
		{
			Vector3 position;
			if (prev)
			{
				var rect = _movable.rect;
				position = new Vector3(rect.width, 0, 0);
			}
			else
			{
				position = new Vector3(-_movable.rect.width, 0, 0);
			}

			Container.localPosition = position;
			// The off-screen spot stays the return target until the swipe ends or a move finishes.
			_positionForReturn = position;

			if (prev)
			{
				_prev.Click();
				// The opposite click is stored so an incomplete swipe can reopen the report that
				// was shown before.
				_swipeNotCompletedCallback = _next.Click;
			}
			else
			{
				_next.Click();
				_swipeNotCompletedCallback = _prev.Click;
			}
		}

		private bool CheckDragAbility(bool prev)
		{
			return prev && CanShowPrevReport != null && CanShowPrevReport.Value ||
				   !prev && CanShowNextReport != null && CanShowNextReport.Value;
		}
	}
}
