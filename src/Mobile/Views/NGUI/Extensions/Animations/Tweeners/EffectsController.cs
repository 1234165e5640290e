/*
 * Drives slow motion by loading a TweenEffects tweener with start and end values and then enabling
 * it. The tweener then interpolates Time.timeScale over TweenDuration. When a RenderImage is
 * assigned, it also interpolates that image's brightness, saturation and contrast. EffectsEnable
 * heads toward a slowed timescale and the configured color amounts. EffectsDisable heads back to
 * timescale 1 with every color amount at 1. Both read their start values from the live state, and
 * both pass the change on to PlaySoundTimelineAction. EnableSlowMotion and DisableSlowMotion only
 * forward to these two methods.
 */
using System;
using Assets.Core.Views.Base.Common.Animations;
using Assets.Core.Views.Base.Common.Animations.TimelineActions;
using UnityEngine;

namespace Assets.Mobile.Views.NGUI.Extensions.Animations.Tweeners
{
    public class EffectsController : MonoBehaviour
    {
        public const float NormalTimescale = 1f;
        public RenderImage RenderImage;
        public TweenEffects EffectsTweener;
        public bool Enable = true;
        public bool EnableColorEffects = true;

        [Range(0f, 1f)] public float SlowTimescale = 0.5f;

        [Range(0f, 1.5f)] public float BrightnessAmount = 1f;

        [Range(0f, 2f)] public float SaturationAmount = 1f;

        [Range(0f, 3f)] public float ContrastAmount = 1f;


        [Range(0f, 3f)] public float TweenDuration = 0.15f;

        public bool IsActive
        {
            // True only when the timescale is within 1e-7 of normal, so a timescale of 0.5 gives
            // false.
            get { return Mathf.Abs(Time.timeScale - NormalTimescale) < 1e-07f; }
        }

        public static bool SlowMotionEnabled
        {
            // True whenever the timescale differs from 1 by more than 1e-10, so both 0.5 and 2
            // count.
            get { return Math.Abs(Time.timeScale - NormalTimescale) > 1e-10f; }
        }

        /// <summary>
        /// Static, so each newly constructed controller replaces the previous one.
        /// </summary>
        public static EffectsController Instance { get; private set; }

        private EffectsController()
        {
            Instance = this;
        }

        public void EnableSlowMotion()
        {
            EnableSlowMotion(SlowTimescale);
        }

        public void EnableSlowMotion(float timeScale)
        {
            EffectsEnable(timeScale);
        }

        public void DisableSlowMotion()
        {
            EffectsDisable();
        }


        [ContextMenu("TweenEffects")]
        public void EffectsEnable(float timeScale = 0f)
        {
            // A near-zero argument, including the default, means SlowTimescale. For example,
            // EffectsEnable() with SlowTimescale 0.5 tweens toward 0.5, so this path never tweens
            // time to a stop.
            if (Math.Abs(timeScale) < 0.000001f)
            {
                timeScale = SlowTimescale;
            }

            // Without Enable or a tweener, nothing changes, and the sound notification below is
            // skipped as well.
            if (!Enable || !EffectsTweener)
            {
                return;
            }

            // Without a RenderImage, the tweener's color fields are left as they were and only the
            // timescale values are set here.
            if (RenderImage)
            {
                EffectsTweener.RenderImage = RenderImage;
                // The tween starts from the image's current values, so a tween begun
                // mid-transition has no jump.
                EffectsTweener.fromBrightness = RenderImage.brightnessAmount;
                EffectsTweener.fromSaturation = RenderImage.saturationAmount;
                EffectsTweener.fromContrast = RenderImage.contrastAmount;
                EffectsTweener.toBrightness = BrightnessAmount;
                EffectsTweener.toSaturation = SaturationAmount;
                EffectsTweener.toContrast = ContrastAmount;
            }

            EffectsTweener.fromTimescale = Time.timeScale;
            EffectsTweener.toTimescale = timeScale;
            EffectsTweener.duration = TweenDuration;
            EffectsTweener.Enable = Enable;
            EffectsTweener.EnableColorEffects = EnableColorEffects;
            EffectsTweener.enabled = true;

            // Sound gets the target timescale at once, not as the tween progresses.
            PlaySoundTimelineAction.EnableSlowMotion(timeScale);
        }

        [ContextMenu("DisableEffects")]
        public void EffectsDisable()
        {
            if (!Enable || !EffectsTweener)
            {
                return;
            }

            if (RenderImage)
            {
                EffectsTweener.RenderImage = RenderImage;
                EffectsTweener.fromBrightness = RenderImage.brightnessAmount;
                EffectsTweener.fromSaturation = RenderImage.saturationAmount;
                EffectsTweener.fromContrast = RenderImage.contrastAmount;
                // 1 is the neutral amount for all three values and matches the TweenEffects
                // defaults.
                EffectsTweener.toBrightness = 1f;
                EffectsTweener.toSaturation = 1f;
                EffectsTweener.toContrast = 1f;
            }

            EffectsTweener.fromTimescale = Time.timeScale;
            EffectsTweener.toTimescale = NormalTimescale;
            EffectsTweener.duration = TweenDuration;
            EffectsTweener.Enable = Enable;
            EffectsTweener.EnableColorEffects = EnableColorEffects;
            EffectsTweener.enabled = true;

            PlaySoundTimelineAction.DisableSlowMotion();
        }
    }
}
