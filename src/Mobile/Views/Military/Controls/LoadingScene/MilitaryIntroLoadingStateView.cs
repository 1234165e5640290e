/*
 * Intro loading screen that plays a sound track through PlaySound and switches tracks when the
 * context raises OnSoundSet. It also follows game loading progress events. On MainSceneLoading it
 * survives the scene switch and raises its UI camera above the new scene. On SectorSceneLoading it
 * destroys itself. Start subscribes to progress, and OnDisabled unsubscribes.
 */
using Assets.Core.Model.Common;
using Assets.Core.Model.Common.Events;
using Assets.Mobile.ViewModel.Base.Controls.IntroScene;
using Assets.Mobile.Views.Base.Controls.Wizard.Helpers;
using Assets.Core.Views.Base.Common;
using Assets.Core.Views.Base.Sound;
using UnityEngine;

namespace Assets.Mobile.Views.Military.Controls.LoadingScene
{
    public class MilitaryIntroLoadingStateView : BaseView<NewIntroSceneContext>
    {
        /// <summary>
        /// Camera depth applied once the main scene starts loading. With the defaults, depth jumps
        /// from 0 to 10000, so this UI draws over the main scene's cameras.
        /// </summary>
        public int BeforeMainSceneDepth = 10000;

        public PlaySound PlaySound;
        public Camera UICamera;
        public int StartingDepth = 0;
        public string SoundTrack = "sfm_1_introStory_asset";

        protected void Start()
        {
            UICamera.depth = StartingDepth;
            StaticEvent.SubscribeSync<GlobalEventGameLoadingProgress>("GameLoadingStatusNotifier", HandleStatus);
        }

        protected override void OnEnabled()
        {
            Context.OnSoundSet += SetSoundClip;
            SetSoundClip(SoundTrack);
        }

        protected override void OnDisabled()
        {
            Context.OnSoundSet -= SetSoundClip;
            // SetSoundClip always stops playback first, so passing an empty name silences the view
            // even when no clip is found.
            SetSoundClip(string.Empty);
            StaticEvent.Unsubscribe<GlobalEventGameLoadingProgress>(HandleStatus);
        }

        protected void Update()
        {
            // Escape only hides the language chooser and never leaves the loading screen.
            if(Input.GetKeyDown(KeyCode.Escape))
                Context.ShowLanguageChooser.Set(false);
        }

        /// <summary>
        /// Does nothing without a PlaySound. The current sound is stopped before the lookup, so an
        /// unknown track leaves silence rather than the old track.
        /// </summary>
        private void SetSoundClip(string track)
        {
            if (PlaySound == null)
                return;
            PlaySound.Stop();
            var clip = WizardSoundLoader.GetAudioClip(track, true);
            if (clip == null)
                return;
            PlaySound.SoundAsset = clip;
            PlaySound.Play();
        }

        private void HandleStatus(GlobalEventGameLoadingProgress e)
        {
            // The two checks are independent. A MainSceneLoading event keeps the object alive, and
            // a later SectorSceneLoading event removes it.
            if (e == GlobalEventGameLoadingProgress.MainSceneLoading)
            {
                DontDestroyOnLoad(gameObject);
                UICamera.depth = BeforeMainSceneDepth;
            }
            if (e == GlobalEventGameLoadingProgress.SectorSceneLoading)
            {
                Destroy(gameObject);
            }
        }
    }
}
