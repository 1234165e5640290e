/*
 * Base class for animating form transitions. An open or close request maps a FormOpenMethod to a
 * move direction. Horizontal page moves run the subclass's Animation coroutine on this object;
 * vertical moves are handed to CameraAnimation with Duration. Completion callbacks build up in
 * _onFinished and are all run by OnFinishAnim, which then raises MovingCompleted. _currentPosition
 * tracks the page offset that is passed to each form through SetSides.
 */
using System;
using System.Collections;
using Assets.Core.ViewModel.Common.Navigation;
using UnityEngine;

namespace Assets.Core.Views.Base.Common.Animations
{
    public abstract class AnimationFormController : MonoBehaviour, IAnimationFormController
    {
        public abstract void SetClickActive(bool value);
        protected abstract IEnumerator Animation();
        protected abstract float Duration { get; }
        protected Vector3 EndPosition;
        protected CameraAnimationController CameraAnimation;
        public event Action MovingCompleted;
        protected Vector2 Sides;
        /// <summary>
        /// Page offset of the current form. Example: with Sides.x = 10, NextPage from 0 gives 10
        /// and PrevPage brings it back to 0; Clean resets it.
        /// </summary>
        private Vector2 _currentPosition = Vector2.zero;
        private bool _isMoving;
        private Action _onFinished;
        private Coroutine _moveCoroutine;

        public enum Methods
        {
            MoveDown,
            MoveUp,
            MoveLeft,
            MoveRight,
            None
        }

        /// <summary>
        /// Анимирует открытие формы.
        /// </summary>
        /// <param name="form">Форма.</param>
        /// <param name="method">Способ открытия.</param>
        /// <param name="onOpened">Action вызывается, когда форма уже открыта и позиционирована.</param>
        public void AnimateOpenForm(IAnimatedForm form, FormOpenMethod method, Action onOpened = null)
        {
            Methods direction = GetDirection(
                method,
                isOpen: true
            );

            // The offset is updated before SetSides, so the form is placed at the page it is
            // moving to.
            switch (method)
            {
                case FormOpenMethod.Clean:
                    _currentPosition = Vector2.zero;
                    break;
                case FormOpenMethod.NextPage:
                    _currentPosition.x += Sides.x;
                    break;
                case FormOpenMethod.PrevPage:
                    _currentPosition.x -= Sides.x;
                    break;
            }

            var formView = (IAnimatedFormView)form;

            formView.SetSides(
                _currentPosition,
                Sides
            );

            formView.StartAnimation();

            // An interrupted move is cut short: the camera is stopped, the coroutine is halted and
            // the object jumps to that move's EndPosition. Callbacks already queued stay in
            // _onFinished and run when the new move finishes.
            if (_isMoving)
            {
                CameraAnimation.ForceStop();
                if (_moveCoroutine != null)
                {
                    StopCoroutine(_moveCoroutine);
                    _moveCoroutine = null;
                }
                gameObject.transform.localPosition = EndPosition;
            }
            _onFinished += () =>
            {
                if (onOpened != null)
                {
                    onOpened();
                }
                formView.EndAnimation();
            };
            Move(direction);
        }

        /// <summary>
        /// Анимирует закрытие формы.
        /// </summary>
        /// <param name="form">Форма.</param>
        /// <param name="method">Способ открытия.</param>
        /// <param name="onClosed">Action вызывается, когда форма уже закрыта.</param>
        public void AnimateCloseForm(
            IAnimatedForm form,
            FormOpenMethod method,
            Action onClosed = null
        )
        {
            IAnimatedFormView formView = (IAnimatedFormView)form;

            // Closing an unopened form does nothing and queues no callback.
            if (!formView.IsOpened)
            {
                return;
            }

            formView.StartAnimation();

            _onFinished += () =>
            {
                if (onClosed != null)
                {
                    onClosed();
                }
                formView.EndAnimation();
            };

            // For any method other than Clean, the callback stays queued and runs when the next
            // move finishes.
            if (method != FormOpenMethod.Clean)
            {
                return;
            }

            Methods direction = GetDirection(method, isOpen: false);
            Move(direction);
        }

        /// <summary>
        /// Перемещает форму в заданном направлении.
        /// </summary>
        /// <param name="direction">Направление.</param>
        public void Move(Methods direction)
        {
            // _isMoving remains true until OnFinishAnim.
            _isMoving = true;

            // The target starts at the current position; horizontal moves shift it by one Sides.x,
            // so with Sides.x = 10 and x = 20, MoveLeft targets 10.
            EndPosition = gameObject.transform.localPosition;
            switch (direction)
            {
                case Methods.MoveUp:
                    gameObject.transform.localPosition = EndPosition = Vector3.zero;
                    CameraAnimation.Reset();
                    break;
                case Methods.MoveLeft:
                    EndPosition.x -= Sides.x;
                    break;
                case Methods.MoveRight:
                    EndPosition.x += Sides.x;
                    break;
                case Methods.MoveDown:
                    CameraAnimation.UpdatePosition();
                    break;
            }

            // Horizontal moves add a camera update to the callbacks, and the coroutine handle is
            // kept so an interrupting open can stop it.
            if (direction == Methods.MoveLeft || direction == Methods.MoveRight)
            {
                _onFinished += CameraAnimation.UpdatePosition;
                _moveCoroutine = StartCoroutine(Animation());
            }
            else
            {
                // MoveUp and None both map to camera Up; only MoveDown maps to Down. The camera
                // calls OnFinishAnim after Duration.
                CameraAnimation.Move(direction != Methods.MoveDown
                    ? CameraAnimationController.MoveDirections.Up : CameraAnimationController.MoveDirections.Down,
                    Duration, OnFinishAnim
                );
            }
        }

        /// <summary>
        /// Clean gives MoveUp on open and MoveDown on close; NextPage gives MoveRight on open and
        /// None on close; PrevPage gives MoveLeft either way.
        /// </summary>
        private static Methods GetDirection(FormOpenMethod method, bool isOpen = true)
        {
            Methods direction = Methods.None;
            switch (method)
            {
                case FormOpenMethod.Clean:
                    direction = isOpen ? Methods.MoveUp : Methods.MoveDown;
                    break;
                case FormOpenMethod.NextPage:
                    if (isOpen)
                        direction = Methods.MoveRight;
                    break;
                case FormOpenMethod.PrevPage:
                    direction = Methods.MoveLeft;
                    break;
            }
            return direction;
        }

        protected void OnFinishAnim()
        {
            _isMoving = false;

            // The chain is detached before it is invoked, so callbacks that start a new move queue
            // into a fresh chain rather than the one being run.
            var onFinished = _onFinished;
            _onFinished = null;
            if (onFinished != null)
            {
                onFinished();
            }

            if (MovingCompleted != null)
            {
                MovingCompleted();
            }
        }
    }
}
