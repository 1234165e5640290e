/*
 * Base for the global map go-home button, which points an arrow from the current position toward
 * the user's position. Each update shows the button and restarts a hide timer of HideDelay
 * seconds. Derived classes provide the show and hide tween and the label text. The coroutine is
 * started and stopped by name so that Show and Hide can cancel it.
 */
using System.Collections;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Controls.MainScene.Map;
using UnityEngine;

namespace Assets.Mobile.Views.Base.Controls.MainScene
{
    public abstract class GlobalMapGoHomeButtonBase : MonoBehaviour
    {
        public enum CurrentArrowState
        {
            Left,
            BottomLeft,
            Bottom,
            RightBottom,
            Right,
            TopRight,
            Top,
            LeftTop,
        }

        public Transform Arrow;
        public float HideDelay = 2f;
        /// <summary>
        /// Tracks the tween state, so Show and Hide play their tween only on a real change.
        /// </summary>
        public bool Visible { get; protected set; }

        private bool _dirty;

        /// <summary>
        /// Does nothing while the object is inactive, so a coroutine is never started on an
        /// inactive object. The arrow direction is userPosition minus currentPosition.
        /// </summary>
        public void UpdateStaticButton(Vector3 userPosition, Vector3 currentPosition, string text, float? cameraRotation = null)
        {
            if (!gameObject.activeSelf || !gameObject.activeInHierarchy)
            {
                return;
            }
            Show();
            if (gameObject.activeSelf && gameObject.activeInHierarchy)
            {
                StartCoroutine("DelayedHide");
            }
            var pos = userPosition - currentPosition;
            UpdateArrow(pos, cameraRotation);
            SetLabelText(text);
        }

        public void Hide()
        {
            // StopCoroutine is called only while the object is active itself. The Visible check
            // then makes a second Hide do nothing.
            if (gameObject.activeSelf)
            {
                StopCoroutine("DelayedHide");
            }
            if (!Visible)
            {
                return;
            }
            PlayTweener(true);
            Visible = false;
        }

        protected abstract void PlayTweener(bool reverse);
        protected abstract void SetLabelText(string value);

        protected virtual void Start()
        {
            Visible = false;
        }

        protected void OnEnable()
        {
            // Does something only when _dirty is set. It then clears the flag, shows the button
            // and restarts the hide timer.
            if (!_dirty)
            {
                return;
            }
            _dirty = false;
            Show();
            StartCoroutine("DelayedHide");
        }

        private void Show()
        {
            // Any pending hide is cancelled, so each show restarts the full delay.
            StopCoroutine("DelayedHide");
            if (Visible)
            {
                return;
            }
            PlayTweener(false);
            Visible = true;
        }

        private IEnumerator DelayedHide()
        {
            yield return new WaitForSeconds(HideDelay);
            Hide();
        }

        /// <summary>
        /// The x and z parts of the offset set the arrow's z angle. Example: (0,0,1) gives 90
        /// degrees, and a camera rotation of 30 makes it 120.
        /// </summary>
        protected virtual void UpdateArrow(Vector3 position, float? cameraRotation = null)
        {
            var zAngle = Mathf.Atan2(position.z, position.x)*Mathf.Rad2Deg;
            var euler = Vector3.zero;
            euler.z = zAngle;
            if (cameraRotation != null)
            {
                euler.z += cameraRotation.Value;
            }
            Arrow.transform.localEulerAngles = euler;
        }
    }
}
