/*
 * Crossfades between rain and ambient audio mixer volumes. Once the sound controller has
 * initialised, it records the mixer's current rain and ambient levels as their full volumes and
 * silences rain. RainStateChange then tweens one group up to its recorded level and the other down
 * to -80 over TransitionTime.
 */
using Assets.Core.Dependencies.Logging;
using Assets.Core.Views.Base.Common.Misc;
using Assets.Core.ViewModel;

namespace Assets.Core.Views.Base.Sound
{
    public class RainSoundController : SingletonBehavior<RainSoundController>
    {
        public string RainVolumeParam = "RainEnvVolume";

        public string AmbientVolumeParam = "AmbientEnvVolume";

        public float TransitionTime = 1;
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType);

        private float _rainMaxVolume;
        private float _ambientMaxVolume;

        protected override void OnStarting()
        {
            base.OnStarting();

            if (AppView.SoundController == null)
            {
                Log.Error("SoundMixerController is null");
                return;
            }

            // Init runs only after the controller initialises; with no controller, rain is never
            // muted and no levels are recorded.
            AppView.SoundController.ExecuteAfterInitialize(Init);
        }


        private void Init()
        {
            // The levels must be read before rain is silenced, or the rain's full volume would be
            // recorded as -80.
            RefreshRainMixerParams();

            DisableRainSound();
        }

        private void RefreshRainMixerParams()
        {
            AppView.SoundController.SoundMixer.GetFloat(Instance.RainVolumeParam, out _rainMaxVolume);
            AppView.SoundController.SoundMixer.GetFloat(Instance.AmbientVolumeParam, out _ambientMaxVolume);
        }

        private void DisableRainSound()
        {
            // -80 dB is the audio mixer's lowest volume, so this mutes rain.
            AppView.SoundController.SoundMixer.SetFloat(Instance.RainVolumeParam, -80);
        }


        public void RainStateChange(bool EnableRain)
        {
            if (!Instance)
            {
                return;
            }
           

            if (EnableRain)
            {
                AppView.SoundController.TweenParam(RainVolumeParam, _rainMaxVolume, TransitionTime);
                AppView.SoundController.TweenParam(AmbientVolumeParam, -80, TransitionTime);
            }
            else
            {
                AppView.SoundController.TweenParam(RainVolumeParam, -80, TransitionTime);
                AppView.SoundController.TweenParam(AmbientVolumeParam, _ambientMaxVolume, TransitionTime);
            }

        }
    }
}
