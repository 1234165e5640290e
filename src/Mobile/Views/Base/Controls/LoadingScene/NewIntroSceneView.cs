/*
 * Plays the intro story track while enabled and follows track requests from the context. Escape
 * hides the language chooser.
 */
using Assets.Core.Views.Base.Common;
using Assets.Core.Views.Base.Sound;
using Assets.Mobile.ViewModel.Base.Controls.IntroScene;
using Assets.Mobile.Views.Base.Controls.Wizard.Helpers;
using UnityEngine;

namespace Assets.Mobile.Views.Base.Controls.LoadingScene
{
    public class NewIntroSceneView : BaseView<NewIntroSceneContext>
    {
        public PlaySound PlaySound;

        protected override void OnEnabled()
        {
            // Subscribes before playing the opening story track, so later requests from the
            // context replace it.
            Context.OnSoundSet += SetSoundClip;
            SetSoundClip("sfm_1_introStory_asset");
        }

        protected override void OnDisabled()
        {
            Context.OnSoundSet -= SetSoundClip;
            // SetSoundClip always stops the current sound first, so disabling the view stops the
            // story track.
            SetSoundClip(string.Empty);
        }

        protected void Update()
        {
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                Context.ShowLanguageChooser.Set(false);
            }
        }

        /// <summary>
        /// If no clip is found for the track, the sound stays stopped.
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
