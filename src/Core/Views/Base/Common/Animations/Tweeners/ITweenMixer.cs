/*
 * Tweens a named AudioMixer parameter to a target float over a duration.
 */
using UnityEngine.Audio;

namespace Assets.Core.Views.Base.Common.Animations.Tweeners
{
    public interface ITweenMixer
    {
        void Run(string paramName, AudioMixer mixer, float to, float duration);
    }
}
