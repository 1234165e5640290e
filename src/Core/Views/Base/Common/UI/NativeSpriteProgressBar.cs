/*
 * Shows progress by scaling and moving the Foreground transform between a zero and a full state,
 * tinting it from a list of color thresholds. In play mode, a second AdditionForeground trails
 * behind and catches up after a delay. Inspector edits reach OnChange and OnChangeImage through
 * ObservableProperty callbacks. SetProgress applies the color, restarts the catch-up coroutine
 * from the previously committed progress, places Foreground and records the value for the next
 * call. Before it moves the trailing bar, the coroutine briefly brightens Foreground by ColorShift
 * and then restores the saved color.
 */
using System.Collections;
using System.Collections.Generic;
using Assets.Core.Views.Base.Common.Misc.PropertyAttributes;

namespace Assets.Core.Views.Base.Common.UI
{
    using UnityEngine;

    public class NativeSpriteProgressBar : MonoBehaviour
    {
        [ObservableProperty(EditedCallbackName = "OnChangeImage")]
        public SpriteRenderer Foreground;

        [ObservableProperty(EditedCallbackName = "OnChangeImage")]
        public SpriteRenderer AdditionForeground;

        [ObservableProperty(EditedCallbackName = "OnChange")]
        public float Progress;

        public float AdditionForegroundResizeTimeout = 0.3f;
        public float AdditionForegroundResizeDuration = 0.3f;
        public Vector2 FullSize;
        public Vector2 ZeroSize;
        public Vector2 FullSizePosition;
        public Vector2 ZeroSizePosition;
        public Vector3 ColorShift = new Vector3(0.2f, 0.2f, 0.2f);
        public List<ColorPercent> Colors = new List<ColorPercent>();
        private Coroutine _coroutine;
        private Vector3 _defaultColor;
        /// <summary>
        /// Progress committed by the last SetProgress; it is the starting point of the next
        /// trailing animation.
        /// </summary>
        private float _oldProgress;

        public void CheckPositions()
        {
            SpriteRenderer spriteRenderer = Foreground.GetComponent<SpriteRenderer>();
            if (spriteRenderer)
            {
                // The zero position is FullSize.x divided by the sprite width in pixels and by
                // -100. For example, FullSize.x of 2 and a width of 200 give -0.0001.
                ZeroSizePosition = new Vector2(FullSize.x / spriteRenderer.sprite.rect.width / -100f, 0);                
            }
        }

        public void OnChangeImage()
        {
            // Whatever scale Foreground has at this moment becomes the full state, and the zero
            // state keeps its height with no width.
            FullSize = Foreground.transform.localScale;
            ZeroSize = new Vector2(0, FullSize.y);

            CheckPositions();
            OnChange();
        }

        public void OnChange()
        {
            // Mathf.Lerp clamps its third argument, so 1.3 becomes 1 and -0.2 becomes 0 before it
            // is applied.
            SetProgress(Mathf.Lerp(0f, 1f, Progress));
        }

        public void SetProgress(float progress)
        {
            if (!Foreground)
            {
                return;
            }

            // The color is set before the coroutine starts, so the coroutine saves this new color
            // as the one to restore.
            SetPercentColor(progress);

            if (Application.isPlaying)
            {
                if (_coroutine != null)
                {
                    // Restoring the saved color when the flash is interrupted keeps repeated calls
                    // from stacking ColorShift.
                    StopCoroutine(_coroutine);
                    SetDefaultColor();
                }
                _coroutine = StartCoroutine(ResizeAdditionForegroundCoroutine(_oldProgress, progress));
            }

            SetProgressVisualState(Foreground.transform, progress, FullSize, ZeroSize, FullSizePosition, ZeroSizePosition);
            // Progress is written only when it differs by more than 1e-5, so a value such as
            // 0.500001 against 0.5 leaves Progress, and therefore _oldProgress, at 0.5.
            if (System.Math.Abs(Progress - progress) > 0.00001f)
            {
                Progress = progress;
            }
            _oldProgress = Progress;
        }

        private static void SetProgressVisualState(Transform t, float progress, Vector2 fullSize, Vector2 zeroSize, Vector2 fullPos, Vector2 zeroPos)
        {
            Vector2 diff = fullSize - zeroSize;
            Vector2 diffPos = fullPos - zeroPos;
            // Linear in progress. With zero scale (0, 1), full scale (3, 1) and progress 0.5, the
            // scale is (1.5, 1). Values outside 0 to 1 extrapolate beyond both states.
            t.transform.localScale = new Vector2(zeroSize.x + diff.x * progress, zeroSize.y + diff.y * progress);
            t.transform.localPosition = new Vector2(zeroPos.x + diffPos.x * progress, zeroPos.y + diffPos.y * progress);
        }

        private void SetPercentColor(float progress)
        {
            // At least two entries are needed; otherwise the color is left as is.
            if (Colors == null || Colors.Count < 2)
            {
                return;
            }

            ColorPercent cp = Colors[0];
            for (int i = 1; i < Colors.Count; i++)
            {
                ColorPercent targetCp = Colors[i];
                // The result is the lowest threshold, among entries after the first, that is at or
                // above progress and below the current pick; otherwise the first entry is used.
                // With thresholds 1.0, 0.3 and 0.6, progress 0.4 picks 0.6 and progress 0.2 picks
                // 0.3.
                if (targetCp.Percent >= progress && cp.Percent > targetCp.Percent)
                {
                    cp = targetCp;
                }
            }

            Foreground.color = cp.Color;
            SaveDefaultColor();
        }

        private void SaveDefaultColor()
        {
            // Only RGB is saved; SetDefaultColor and ShiftColor rebuild the color with alpha 1.
            _defaultColor.x = Foreground.color.r;
            _defaultColor.y = Foreground.color.g;
            _defaultColor.z = Foreground.color.b;
        }

        private void ShiftColor()
        {
            Vector3 br = new Vector3(Foreground.color.r, Foreground.color.g, Foreground.color.b);
            // Each channel is raised by ColorShift, for example 0.5 to 0.7, and the result is not
            // clamped here.
            br = br + ColorShift;
            Foreground.color = new Color(br.x, br.y, br.z);
        }

        private void SetDefaultColor()
        {
            Foreground.color = new Color(_defaultColor.x, _defaultColor.y, _defaultColor.z);
        }

        public IEnumerator ResizeAdditionForegroundCoroutine(float progress, float targetProgress)
        {
            SaveDefaultColor();
            ShiftColor();
            // Foreground stays brightened for the timeout; the trailing bar moves only after the
            // color is restored.
            yield return new WaitForSeconds(AdditionForegroundResizeTimeout);
            SetDefaultColor();

            if (!AdditionForeground)
            {
                yield break;
            }

            float diff = targetProgress - progress;
            float currProgress = progress;
            while (true)
            {
                // Each frame covers the share of the difference that matches elapsed time over the
                // duration. A difference of 0.4 over 0.3 seconds at 0.016 seconds per frame moves
                // about 0.0213 per frame.
                float part = Time.deltaTime / AdditionForegroundResizeDuration;
                currProgress += diff * part;

                SetProgressVisualState(AdditionForeground.transform, currProgress, FullSize, ZeroSize, FullSizePosition, ZeroSizePosition);
                // Stops once the value has passed the target in its direction of travel, then
                // snaps exactly to the target. A zero difference stops on the first frame.
                if (diff > 0 == currProgress > targetProgress)
                {
                    SetProgressVisualState(AdditionForeground.transform, targetProgress, FullSize, ZeroSize, FullSizePosition, ZeroSizePosition);
                    yield break;
                }
                yield return null;
            }
        }

        /// <summary>
        /// Serializable threshold entry with a color and a percent from 0 to 1, defaulting to 1.
        /// </summary>
        [System.Serializable]
        public class ColorPercent
        {
            public Color Color;

            [Range(0f, 1f)]
            public float Percent = 1f;
        }
    }
}
