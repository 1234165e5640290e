/*
 * A UITweener that, on every update, lerps Time.timeScale by the tween factor. When a RenderImage
 * is assigned, it also lerps that image's brightness, saturation and contrast. EffectsController
 * fills in these fields before enabling it.
 */
using Assets.Core.Views.Base.Common.Animations;
using UnityEngine;

namespace Assets.Mobile.Views.NGUI.Extensions.Animations.Tweeners {
    public class TweenEffects : UITweener {
        
        public RenderImage RenderImage;
        public bool Enable = true;
        public bool EnableColorEffects = true;
        [Range(0f, 1.5f)] public float fromBrightness = 1f;
        [Range(0f, 1.5f)] public float toBrightness = 1f;

        [Range(0f, 2f)] public float fromSaturation = 1f;
        [Range(0f, 2f)] public float toSaturation = 1f;

        [Range(0f, 3f)] public float fromContrast = 1f;
        [Range(0f, 3f)] public float toContrast = 1f;


        [Range(0f, 3f)] public float fromTimescale = 1f;
        [Range(0f, 3f)] public float toTimescale = 1f;


        protected override void OnUpdate(float factor, bool isFinished) {
            if (RenderImage)
            {
                RenderImage.brightnessAmount = Mathf.Lerp(fromBrightness, toBrightness, factor);
                RenderImage.saturationAmount = Mathf.Lerp(fromSaturation, toSaturation, factor);
                RenderImage.contrastAmount = Mathf.Lerp(fromContrast, toContrast, factor);    
            }
            
            // This runs even without a RenderImage. For example, from 1 to 0.5 at factor 0.5 sets
            // the global timescale to 0.75.
            Time.timeScale = Mathf.Lerp(fromTimescale, toTimescale, factor);
        }
    }
}
