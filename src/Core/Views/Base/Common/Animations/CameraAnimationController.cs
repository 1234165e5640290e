/*
 * Slides the camera's viewport rectangle vertically over time, shaped by an AnimationCurve. Move
 * starts the Moving coroutine. It steps an input from -1 towards 0 for Up, or from 0 towards -1
 * for Down, and feeds it through Curve into the rect's y. When the rect reaches the end value, it
 * calls the optional end action and snaps to that value. ForceStop cancels a running move without
 * the action and applies the same snap. Reset restores orthographic size 1 and the position
 * captured in Initialize.
 */
using System;
using System.Collections;
using UnityEngine;

namespace Assets.Core.Views.Base.Common.Animations
{
    public class CameraAnimationController : BaseCameraViewportController
    {
        public enum MoveDirections
        {
            Up,
            Down
        }

        public AnimationCurve Curve;

        private float _endValue;
        private Vector2 _startPosition;
        private Action _endAction; 
        private Coroutine _movingCoroutine;

        public void Reset()
        {
            CurrentCamera.orthographicSize = 1f;
            CameraPosition = _startPosition;
        }

        public void UpdatePosition()
        {
            CameraPosition = CurrentCamera.transform.position;
        }

        public void Move(MoveDirections direction, float time, Action endAction = null)
        {
            _endAction = endAction;
            _movingCoroutine = StartCoroutine(Moving(direction, time));
        }

        public void ForceStop()
        {
            _endAction = null;
            if (_movingCoroutine != null)
                StopCoroutine(_movingCoroutine);
            _movingCoroutine = null;
            // _endValue comes from the last Move, or is 0 if none has run.
            ChangeViewportRect(0f, _endValue);
            CurrentCamera.orthographicSize = 1f;
        }

        protected override void Initialize()
        {
            base.Initialize();

            _startPosition = CameraPosition;
            
            if(Curve == null)
                Debug.LogError("AnimationCurve not found");
        }

        private IEnumerator Moving(MoveDirections direction, float time)
        {
            CurrentCamera.orthographicSize = 1f;
            _endValue = direction == MoveDirections.Up ? 0f : -1f;
            float y = direction == MoveDirections.Up ? -1f : 0f;
            var displacement = direction == MoveDirections.Up ? 1 : -1;

            ChangeViewportRect(0f, y);

            // Two frames pass with the start rect in place before motion begins.
            yield return null;

            yield return null;

            // Whether the loop ends depends on the curve. The check reads rect.y as set on the
            // previous frame, so Curve must carry it to 0 for Up or to -1 for Down.
            while (true)
            {
                if (direction == MoveDirections.Up)
                {
                    if (CurrentCamera.rect.y >= _endValue)
                        break;
                }
                else if (CurrentCamera.rect.y <= _endValue)
                    break;

                // With time 2 and a 0.02 s frame, the input moves 0.01 per frame, so it covers its
                // unit span in about 100 frames.
                y += displacement*Time.deltaTime/time;
                ChangeViewportRect(0f, Curve.Evaluate(y));

                yield return null;
            }

            // The action runs before the final snap, so it sees the last curve-driven rect.
            if(_endAction != null)
                _endAction();

            ChangeViewportRect(0f, _endValue);
            CurrentCamera.orthographicSize = 1f;
        }
    } 
}
