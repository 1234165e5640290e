/*
 * Plays the voice track for the current wizard step when TryPlaySound is called. The asset is
 * taken from a bundle when one can provide it, or from Resources otherwise.
 */
using Assets.Core.Dependencies.Logging;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.Views.Base;
using Assets.Core.Views.Base.Sound;
using Assets.Core.Views.Base.Common.Misc;
using Assets.Mobile.ViewModel.Base.Managers;
using UnityEngine;

namespace Assets.Mobile.Views.Base.Controls.Wizard.Clients
{
    public class WizardSimpleSoundClient : MonoBehaviour
    {
        public PlaySound PlaySound;
        public string ResourcesPath;

        public void TryPlaySound()
        {
            // Always stops the current track first, so even a call that plays nothing silences the
            // previous voice.
            PlaySound.Stop();
            if (AppViewModel<MainSceneManager>.Impl.Context != null &&
                !AppViewModel<MainSceneManager>.Impl.Context.IsSoundEnabled.Value)
            {
                return;
            }
            var soundId = WizardManager.Instance.GetSoudTrack();

            if (string.IsNullOrEmpty(soundId))
            {
                return;
            }
            if (AppView.Bundles.CanGetBundleForGameObject(soundId))
            {
                var audioGo = AppView.Bundles.GetGameObject(soundId);
                SetUpTrack(audioGo.GetComponent<SoundAsset>());
            }
            else
            {
                if (!string.IsNullOrEmpty(ResourcesPath))
                {
                    // The Resources path is ResourcesPath with the sound id appended. With
                    // ResourcesPath empty, the track plays only if a bundle can provide it.
                    SetUpTrack(Resources.Load<SoundAsset>(ResourcesPath + soundId));
                }
            }
        }

        protected void OnDisable()
        {
            if (PlaySound != null)
            {
                PlaySound.Stop();
            }
        }

        /// <summary>
        /// A failed load gives null, so the previous asset stays assigned and nothing plays.
        /// </summary>
        private void SetUpTrack(SoundAsset soundAsset)
        {
            if (soundAsset == null)
            {
                return;
            }

            PlaySound.SoundAsset = soundAsset;
            PlaySound.Play();
        }
    }
}
