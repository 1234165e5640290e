using Assets.Core.Views.Base.Common.Animations.Tweeners;
using UnityEngine;

namespace Assets.Core.Views.Base.Sound
{
    public class TweenMixerPreset : MonoBehaviour
    {
        public TweenMixer TweenMixer;

        protected void Awake()
        {
            // AppView.SoundController must exist before this Awake; the tweener is keyed by its
            // exposed parameter.
            AppView.SoundController.AddTweener(TweenMixer.ExposedParameter, TweenMixer);
        }
    }
}
