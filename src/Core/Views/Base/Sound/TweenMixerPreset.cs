/*
 * Registers the referenced mixer tweener with the app sound controller under its exposed parameter
 * name, once during Awake.
 */
using Assets.Mobile.Views.NGUI.Extensions.Animations.Tweeners;
using UnityEngine;

namespace Assets.Core.Views.Base.Sound
{
    public class TweenMixerPreset : MonoBehaviour
    {
        public TweenMixerNGUI TweenMixer;

        protected void Awake()
        {
            AppView.SoundController.AddTweener(TweenMixer.ExposedParameter, TweenMixer);
        }
    }
}
