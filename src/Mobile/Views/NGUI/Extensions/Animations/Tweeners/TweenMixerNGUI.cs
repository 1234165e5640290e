/*
 * A UITweener that moves one exposed AudioMixer parameter from From to To, writing the
 * interpolated value with SetFloat on each update. When FromCurrent is set, Play and OnEnable
 * first read the parameter's current value into From. Without a mixer or a parameter name, both
 * skip the base call, so the tween does not start. Run configures and enables the tween for
 * ITweenMixer callers.
 */
using Assets.Core.Dependencies.Logging;
using Assets.Core.Views.Base.Common.Animations.Tweeners;
using UnityEngine;
using UnityEngine.Audio;

namespace Assets.Mobile.Views.NGUI.Extensions.Animations.Tweeners {
    public class TweenMixerNGUI : UITweener, ITweenMixer {
        private static readonly ILog Log = LogManager.GetLogger(typeof (TweenMixerNGUI));

        public AudioMixer Mixer;
        public string ExposedParameter;
        public float From;
        public bool FromCurrent;
        public float To = -80;

        public void Run(string paramName, AudioMixer mixer, float to, float transitionTime) {
            ExposedParameter = paramName;
            Mixer = mixer;
            To = to;
            duration = transitionTime;
            FromCurrent = true;
            ResetOnEnable = true;
            // If the component was disabled, enabling it runs OnEnable below, which reads the
            // current mixer value into From before the base tween starts.
            enabled = true;
        }

        protected override void OnUpdate(float factor, bool isFinished) {
            if (!Mixer || string.IsNullOrEmpty(ExposedParameter)) return;
            var returnFrom = To - From;
            // Linear interpolation: From -20, To -80 and factor 0.25 set -35.
            Mixer.SetFloat(ExposedParameter, factor*returnFrom + From);
        }

        public override void Play(bool forward) {
            if (!Mixer) {
                Log.Warn("Warning! No AudioMixer for tween");
                return;
            }

            if (string.IsNullOrEmpty(ExposedParameter)) return;
            if (FromCurrent) Mixer.GetFloat(ExposedParameter, out From);
            base.Play(forward);
        }

        protected override void OnEnable() {
            if (!Mixer) {
                Log.Warn("Warning! No AudioMixer for tween");
                return;
            }

            if (string.IsNullOrEmpty(ExposedParameter)) return;
            if (FromCurrent) Mixer.GetFloat(ExposedParameter, out From);
            base.OnEnable();
        }

        static public TweenMixerNGUI Begin(GameObject go, AudioMixer mixer, string paramName, float duration,
            float value) {
            var tween = Begin<TweenMixerNGUI>(go, duration);
            float from;
            // Begin reads the start value itself, independently of FromCurrent.
            mixer.GetFloat(paramName, out from);
            tween.From = from;
            tween.To = value;

            // A non-positive duration applies the end value immediately and disables the tween so
            // it does not keep running.
            if (duration <= 0f) {
                tween.Sample(1f, true);
                tween.enabled = false;
            }

            return tween;
        }
    }
}
