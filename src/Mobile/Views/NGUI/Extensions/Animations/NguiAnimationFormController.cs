/*
 * Animates a form's position with an NGUI TweenPosition and controls input on all NGUI cameras.
 * Start must run first: it collects the tweener, the CameraAnimationController and the UICamera,
 * reads the Forms layer root size into Sides, and hooks OnFinishAnim to the end of the tween.
 * SetClickActive(false) switches off every listed UICamera and remembers them, and
 * SetClickActive(true) restores that remembered set.
 */
using System.Collections;
using System.Collections.Generic;
using Assets.Core;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Navigation;
using Assets.Core.Views;
using Assets.Core.Views.Base.Common.Animations;
using UnityEngine;

namespace Assets.Mobile.Views.NGUI.Extensions.Animations
{
    public class NguiAnimationFormController : AnimationFormController
    {
        private UICamera _currentCamera;
        private TweenPosition _tweener;

        private readonly List<UICamera> _disabledCams = new List<UICamera>(); 

        /// <summary>
        /// Reads and writes the Camera behind this object's UICamera, so it works only after Start
        /// has found that camera.
        /// </summary>
        public bool CameraActive
        {
            get { return _currentCamera.cachedCamera.enabled; }
            set { _currentCamera.cachedCamera.enabled = value; }
        }

        protected override float Duration
        {
            get { return _tweener.duration; }
        }

        public void Start()
        {
            var root = GetComponentInParent<UIRoot>();
            
            // Each missing component logs an error and aborts Start, which leaves the later fields
            // unset.
            if (root == null)
            {
                Debug.LogError("UIRoot not found");
                return;
            }

            _tweener = GetComponent<TweenPosition>();

            if (_tweener == null)
            {
                Debug.LogError("TweenPosition not found");
                return;
            }
            
            CameraAnimation = GetComponent<CameraAnimationController>();
            
            if (CameraAnimation == null)
            {
                Debug.LogError("CameraAnimationController not found");
                return;
            }

            Sides = AppViewModel.Layers.GetRootSize(LayerId.Forms);
            _currentCamera = GetComponent<UICamera>();

            _currentCamera.transform.localPosition = Vector3.zero;

            _tweener.SetOnFinished(OnFinishAnim);
        }

        public override void SetClickActive(bool value)
        {
            if (value)
            {
                // Cameras destroyed since they were disabled are skipped. The list is then
                // cleared, so the next disable starts from an empty list.
                foreach (var cam in _disabledCams)
                {
                    if (cam)
                        cam.enabled = true;
                }

                _disabledCams.Clear();
            }
            else
            {
                // The current cameras are copied before any is disabled, so the disabling loop
                // walks the copy rather than UICamera.list itself.
                for (var i = 0; i < UICamera.list.size; i++)
                {
                    _disabledCams.Add(UICamera.list.buffer[i]);
                }

                foreach (var cam in _disabledCams)
                {
                    cam.enabled = false;
                }
            }
        }

        protected override IEnumerator Animation()
        {
            // Waits one frame before starting the tween, which reuses the duration and curve set
            // on the component's TweenPosition.
            yield return null;
            TweenPosition.Begin(gameObject, _tweener.duration, EndPosition, _tweener.animationCurve);
        }
    }
}
