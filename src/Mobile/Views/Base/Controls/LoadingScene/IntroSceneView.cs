/*
 * Plays the first intro text track when enabled and switches tracks whenever the context asks for
 * it. Escape hides the language chooser.
 */
using Assets.Core.Views.Base.Common;
using Assets.Core.Views.Base.Sound;
using Assets.Mobile.ViewModel.Base.Controls.IntroScene;
using Assets.Mobile.Views.Base.Controls.Wizard.Helpers;
using UnityEngine;

namespace Assets.Mobile.Views.Base.Controls.LoadingScene
{
    public class IntroSceneView : BaseView<IntroSceneContext>
    {
        public PlaySound PlaySound;

        protected override void OnEnabled()
        {
            // Subscribes before playing the opening track, and OnDisabled removes the same
            // handler.
            Context.OnSoundSet += SetSoundClip;
            SetSoundClip("sfm_2_firstIntroText_asset");
        }

        protected override void OnDisabled()
        {
            Context.OnSoundSet -= SetSoundClip;
        }

        protected void Update()
        {
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                Context.ShowLanguageChooser.Set(false);
            }
        }

        /// <summary>
        /// The current sound is always stopped first. If no clip is found for the track, the intro
        /// stays silent.
        /// </summary>
        private void SetSoundClip(string track)
        {
            if (PlaySound == null)
            {
                return;
            }
            PlaySound.Stop();
            var clip = WizardSoundLoader.GetAudioClip(track, true);
            if (clip == null)
            {
                return;
            }
            PlaySound.SoundAsset = clip;
            PlaySound.Play();
        }
    }
}
