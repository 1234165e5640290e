/*
 * When a bound boolean turns true, tweens a widget's height to TargetHeight and, after
 * DisplayDuration seconds, starts a coroutine tween back to StartHeight. False values are ignored,
 * so the shrink is driven only by the timer.
 */
using System;
using System.Collections;
using Assets.Core.Views.Base.Common.Bindings;
using UnityEngine;

namespace Assets.Mobile.Views.NGUI.Extensions.Bindings.UI
{
    [System.Serializable]
    [AddComponentMenu("Braredex/Binding/Tween Appearance Binding")]
    public class TweenAppearanceBinding : BooleanBinding
    {
        public float AnimationDuration;
        public int TargetHeight;
        public int StartHeight;
        public UIWidget Widget;
        public int DisplayDuration;
        
        protected override void OnAwake()
        {
            base.OnAwake();
            if (Widget == null)
            {
                // Widget must be assigned in the inspector; a missing one throws on awake.
                throw new Exception("UIWidget wasn't found (TweenAppearanceBinding)");
            }
        }
        
        protected override void ApplyNewValue(bool newValue)
        {
            if (!newValue)
            {
                return;
            }
            SetStartValues();
        }

        private void SetStartValues()
        {
            if (Widget == null)
            {
                return;
            }
            StartAppearAnimation();
        }

        private void StartAppearAnimation()
        {
            TweenHeight.Begin(Widget, AnimationDuration, TargetHeight);
            // The int DisplayDuration is passed as float seconds; each true value starts another
            // coroutine, so repeated triggers each schedule their own shrink.
            StartCoroutine(StartDiappearAnimation(DisplayDuration));
        }

        private IEnumerator StartDiappearAnimation(float waitTime)
        {
            yield return new WaitForSeconds(waitTime);
            TweenHeight.Begin(Widget, AnimationDuration, StartHeight);
        }
    }
}
