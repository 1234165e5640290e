/*
 * Moves a chat content container up while the native keyboard is open. Notifier reports keyboard
 * open and close. A known keyboard height is applied at once, while a height of zero starts a
 * coroutine that waits FirstAttemptTime and then asks NativeKeyboardManager for the size.
 * OnKeyboardSizeChange turns the pixel height into a fraction of the screen, converts it to the
 * root's reference units minus an offset, and writes the result as the container's local y. A zero
 * height puts it back at 0.
 */
using System.Collections;
using Assets.Core.Dependencies.Utility;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Navigation;
using Assets.Core.Views.UnityUI.Extensions.UI;
using UnityEngine;

namespace Assets.Core.Views.UnityUI.Extensions.Modifiers
{
    public class UUIChatHeightModifier : MonoBehaviour
    {
        public float FirstAttemptTime = 0.2f;
        public UUIKeyboardOnChangeNotifier Notifier;
        public RectTransform ContentContainer;
        public RectTransform OffsetContainer;
        public int Offset;

        private Coroutine _catchKeyboardSizeCoroutine;

        public void Start()
        {
            if (Notifier == null)
            {
                return;
            }
            Notifier.SubscribeOnOpen(KeyboardStart);
            Notifier.SubscribeOnClose(KeyboardEnd);
        }

        private void KeyboardStart()
        {
            // The cast truncates, so any reported size below 1 is treated as not known yet.
            if ((int) NativeKeyboardManager.KeyboardSize == 0)
            {
                StartCatchKeyboardSize();
            }
            else
            {
                OnKeyboardSizeChange(NativeKeyboardManager.KeyboardSize);
            }
        }

        private void KeyboardEnd(string text)
        {
            StopCatchKeyboardSize();
            OnKeyboardSizeChange(0);
        }

        private void StartCatchKeyboardSize()
        {
            // A catch that is already running is not restarted.
            if (_catchKeyboardSizeCoroutine == null)
            {
                _catchKeyboardSizeCoroutine = StartCoroutine(CatchKeyboardSize());
            }
        }

        private void StopCatchKeyboardSize()
        {
            if (_catchKeyboardSizeCoroutine == null)
            {
                return;
            }
            StopCoroutine(_catchKeyboardSizeCoroutine);
            _catchKeyboardSizeCoroutine = null;
        }

        private IEnumerator CatchKeyboardSize()
        {
            return CatchKeyboardSizeNative();
        }

        public void OnKeyboardSizeChange(float height)
        {
            if (ContentContainer == null)
            {
                return;
            }
            var isHidden = height == 0f;


            if (isHidden)
            {
                ResetContentSize();
                return;
            }

            // Example: a 960 px keyboard on a 1920 px screen gives 0.5. With a root height of 1920
            // and an offset of 150, that becomes (960 - 150) / 1920 = 0.421875, and a container
            // 1000 tall at scale 1 is raised to y 421.875.
            var realSizeCoef = GetRealSizeCoef(height);
            var virtualSizeCoef = ConvertRealSizeCoefToVirtual(realSizeCoef);
            var contentMaximumHeight = GetContentMaximumHeight();

            var contentHeight = virtualSizeCoef*contentMaximumHeight;

            UpdateContentHeight(contentHeight);
        }

        private float GetContentMaximumHeight()
        {
            return ContentContainer.localScale.y*ContentContainer.rect.height;
        }

        private void UpdateContentHeight(float y)
        {
            var localPos = ContentContainer.localPosition;
            localPos.y = y;
            ContentContainer.localPosition = localPos;
        }

        private float ConvertRealSizeCoefToVirtual(float realSizeCoef)
        {
            var rootHeight = AppViewModel.Layers.GetMainRootSize().y;
            var virtualOffset = GetOffset();
            var adjustedReference = rootHeight*realSizeCoef;
            var virtualSizeCoef = (adjustedReference - virtualOffset)/rootHeight;
            // An offset larger than the keyboard's share never pushes the content below its
            // resting place.
            if (virtualSizeCoef < 0f)
                virtualSizeCoef = 0f;
            return virtualSizeCoef;
        }

        private float GetRealSizeCoef(float height)
        {
            return height/Screen.height;
        }

        private void ResetContentSize()
        {
            UpdateContentHeight(0f);
        }

        private float GetOffset()
        {
            // With an OffsetContainer, the offset is its height minus Offset; without one it is
            // -Offset, which adds Offset to the lift.
            return OffsetContainer != null ? OffsetContainer.rect.height - Offset : -Offset;
        }

        private IEnumerator CatchKeyboardSizeNative()
        {
            yield return new WaitForSeconds(FirstAttemptTime);
            NativeKeyboardManager.TryGetKeyboardSize(OnKeyboardSizeChange);
            // Clearing the handle here lets the next keyboard open start a new catch.
            _catchKeyboardSizeCoroutine = null;
        }
    }
}
