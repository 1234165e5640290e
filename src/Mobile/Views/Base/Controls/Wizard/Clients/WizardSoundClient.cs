/*
 * Singleton that plays the wizard's voice track whenever the active steps change. It subscribes to
 * the manager one frame after starting and plays once straight away. The intro and outro steps use
 * character-specific voices chosen by the current user's character type. Other steps use the track
 * id from the manager. Tracks are loaded from bundles. Stop is public so popup buttons can silence
 * the voice.
 */
using System.Collections;
using System.Collections.Generic;
using Assets.Core.Dependencies.Logging;
using Assets.Core.Model;
using Assets.Core.Model.Gameplay;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.Views.Base;
using Assets.Core.Views.Base.Common.Misc;
using Assets.Mobile.ViewModel.Base.Managers;
using UnityEngine;
using Assets.Core.Views.Base.Sound;

namespace Assets.Mobile.Views.Base.Controls.Wizard.Clients
{
    public class WizardSoundClient : SingletonBehavior<WizardSoundClient>
    {
        public PlaySound PlaySound;
        [WizardEnumsHelpers.WizardStepIdAsInt]
        public int IntroStep;
        [WizardEnumsHelpers.WizardStepIdAsInt]
        public int OutroStep;
        public List<string> IntroVoices;
        public List<string> OutroVoices;

        protected override bool DestroyOnLoad { get { return true; } }

        protected override void OnStarting()
        {
            StartCoroutine(SubscribeWithDelay());
        }

        private IEnumerator SubscribeWithDelay()
        {
            // Subscription and the first playback wait one frame after OnStarting.
            yield return null;
            WizardManager.Instance.ActiveWizardStepsChanged += TryPlaySound;
            TryPlaySound();
        }

        protected void OnDisable()
        {
            Unsubscribe();
        }

        protected override void OnDestroying()
        {
            Unsubscribe();
        }

        private void Unsubscribe()
        {
            if (WizardManager.Instance != null)
            {
                WizardManager.Instance.ActiveWizardStepsChanged -= TryPlaySound;
            }
        }

        protected void TryPlaySound()
        {
            PlaySound.Stop();
            if (AppViewModel<MainSceneManager>.Impl.Context != null &&
                !AppViewModel<MainSceneManager>.Impl.Context.IsSoundEnabled.Value)
            {
                return;
            }
            // The intro check runs first, so if IntroStep and OutroStep are equal the intro voice
            // is used.
            string soundId;
            if (WizardManager.Instance.ActiveWizardStepId == IntroStep)
            {
                soundId = GetCharacterVoice(true);
            }
            else if (WizardManager.Instance.ActiveWizardStepId == OutroStep)
            {
                soundId = GetCharacterVoice(false);
            }
            else
            {
                soundId = WizardManager.Instance.GetSoudTrack();
            }

            // A null or empty id means the step has no voice and nothing is played.
            if (string.IsNullOrEmpty(soundId))
            {
                return;
            }
            
            var audioGo = AppView.Bundles.GetGameObject(soundId);
            SetUpTrack(audioGo);
        }

        private void SetUpTrack(GameObject soundAsset)
        {
            if (soundAsset == null)
            {
                return;
            }
            // Objects without a SoundAsset component are ignored and nothing plays.
            var rsBasedBundleSoundAsset = soundAsset.GetComponent<SoundAsset>();
            if (rsBasedBundleSoundAsset == null)
            {
                return;
            }
            PlaySound.SoundAsset = rsBasedBundleSoundAsset;
            PlaySound.Play();
        }

        private string GetCharacterVoice(bool isIntro)
        {
            int CharacterTypeId;

            // The guard is disposed as soon as the id is read, so the user data is held only for
            // that read.
            using (UserReadGuard user = AppModel.ReadUserOrUseCurrent())
            {
                CharacterTypeId = user.Character.CharacterTypeId;
            }

            // Character type ids start at 1, so each voice list needs one entry per type in id
            // order: id 1 uses index 0, id 2 index 1.
            return isIntro ? IntroVoices[CharacterTypeId - 1] : OutroVoices[CharacterTypeId - 1];
        }

        public void Stop()
        {
            PlaySound.Stop();
        }
    }
}
