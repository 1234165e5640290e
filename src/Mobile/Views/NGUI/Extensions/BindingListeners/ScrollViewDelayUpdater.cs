/*
 * Waits UpdateDelay frames, resets the scroll view, waits HeightUpdateDelay frames, then grows
 * EmptyWidget by the amount the panel's view is taller than Container. When
 * SubscibeOnContainerChanges is set and both widgets exist, each Container resize starts this
 * sequence, after EmptyWidget is first shrunk to 2x2. Otherwise the sequence starts once on
 * enable. _coroutineInited blocks overlapping runs.
 */
using System;
using System.Collections;
using UnityEngine;

namespace Assets.Mobile.Views.NGUI.Extensions.BindingListeners {
	public class ScrollViewDelayUpdater : MonoBehaviour {

        public int UpdateDelay = 2;
        public UIScrollView ScrollView;
        public UIWidget Container;
        public UIWidget EmptyWidget;
        public int HeightUpdateDelay = 4;
        public bool SubscibeOnContainerChanges;
        private bool _coroutineInited;

        protected void OnEnable() {
            if (ScrollView == null) return;
            if (Container != null && EmptyWidget != null && SubscibeOnContainerChanges) {
                Container.OnSizeChanged += InitCoroutine;
                EmptyWidget.SetDimensions(2, 2);
            } else {
                InitCoroutine();
            }
        }

        protected void OnDisable() {
            _coroutineInited = false;
            if (Container != null && EmptyWidget != null && SubscibeOnContainerChanges) {
                Container.OnSizeChanged -= InitCoroutine;
            }
        }

        private void InitCoroutine() {
            if (_coroutineInited) return;
            _coroutineInited = true;
            StartCoroutine(UpdateScrollView());
        }

        private IEnumerator UpdateScrollView() {
            for (int i = 0; i < UpdateDelay; i++) {
                yield return null;
            }

            ScrollView.ResetPosition();

            for (int i = 0; i < HeightUpdateDelay; i++) {
                yield return null;
            }
            _coroutineInited = false;

            var targetHeight = ScrollView.panel.GetViewSize();
            var heightDiff = targetHeight.y - Container.height;
            // For example, a view height of 800 with a container of 700 turns an EmptyWidget
            // height of 2 into 102. A taller container leaves it unchanged.
            if (heightDiff < 0) yield break;

            var height = EmptyWidget.height + heightDiff;

            EmptyWidget.SetDimensions(2, (Int32)height);
        }
	}
}
