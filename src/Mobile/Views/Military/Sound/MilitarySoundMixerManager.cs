/*
 * Sets audio mixer volume parameters from the sound settings, the open form chain and the current
 * scene place. InitVolumeParams first reads each parameter's starting mixer level as its default.
 * After that, settings changes tween the sound and music masters between those defaults and
 * VolumeMinValue, form changes tween the environment parameter to its default, a middle level or
 * the minimum, and place changes raise the group for the current place while muting the others.
 * The On handlers compare cached state with fresh values and call the Execute methods only when
 * something differs.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Core.Views.Base;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Mobile.ViewModel.Base.Controls.MainScene;
using Assets.Mobile.ViewModel.Base.Managers;
using Assets.Mobile.Views.Base;
using UnityEngine;
using UnityEngine.Audio;

namespace Assets.Mobile.Views.Military.Sound {
    public class MilitarySoundMixerManager : SoundMixerManager {
        /// <summary>
        /// Duration passed to every TweenParam call in this class.
        /// </summary>
        public float TransitionTime = 1f;

       
        public string MusicVolumeParam;
        [HideInInspector] public float DefaultMusicVolume;

        public string SoundVolumeParam;
        [HideInInspector] public float DefaultSoundVolume;

        public string EnvVolumeParam;
        [HideInInspector] public float DefaultEnvVolume;

        /// <summary>
        /// Level tweened to for every muted or deselected parameter.
        /// </summary>
        [HideInInspector] public float VolumeMinValue = -80f;
        
        /// <summary>
        /// Environment level used while a form chain is open and no force-disable form is in it.
        /// </summary>
        public float EnvMidVolume = -20f;

        public List<PlaceConnection> MusicPlaceGroups;
        public List<PlaceConnection> EnvironmentPlaceGroups;
        /// <summary>
        /// Forms whose presence in the chain mutes the environment parameter completely; the
        /// default list holds only CurrentUserInfoForm.
        /// </summary>
        public List<FormType> ForceSoundDisableForms = new List<FormType>(new[] { FormType.CurrentUserInfoForm });
        /// <summary>
        /// Last place applied by ExecutePlaceChanged; OnPlaceChanged compares the fresh place
        /// against it.
        /// </summary>
        public Place CurrentPlace { get; private set; }
        /// <summary>
        /// ForceDisable and FormOpened cache the values last applied by ExecuteFormStateChanged,
        /// for OnFormStateChanged to compare against.
        /// </summary>
        public bool ForceDisable { get; private set; }
        public bool FormOpened { get; private set; }

        [System.Serializable]
        public class PlaceConnection {
            public Place State;
            public string VolumeParamName;
            /// <summary>
            /// Filled from the mixer by InitVolumeParams and tweened back to when this group's
            /// place becomes current.
            /// </summary>
            [HideInInspector] public float DefaultVolume;
        }

        /// <summary>
        /// Указание условий какие микшеры стоит включать
        /// </summary>
        public enum Place {
            None,
            LoadingScene,
            Sector,
            Map
        }
        
        protected override void InitVolumeParams() {
            var mixer = SoundMixerController.SoundMixer;

            // Union compares PlaceConnection by reference, so an instance in both lists is read
            // once, while separate instances naming the same parameter are each read.
            foreach (var placeConnection in MusicPlaceGroups.Union(EnvironmentPlaceGroups))
                mixer.GetFloat(placeConnection.VolumeParamName, out placeConnection.DefaultVolume);

            // The Execute methods tween back to these defaults, so until this has run they hold
            // the float default 0.
            mixer.GetFloat(MusicVolumeParam, out DefaultMusicVolume);
            mixer.GetFloat(SoundVolumeParam, out DefaultSoundVolume);
            
            mixer.GetFloat(EnvVolumeParam, out DefaultEnvVolume);
        }

        protected override void ExecuteSettingsChanged() {
            // The sound and music master parameters change here, and per-place groups are retuned
            // for the current place; the environment parameter keeps its level.
            AppView.SoundController.TweenParam(SoundVolumeParam, SoundEnabled ? DefaultSoundVolume : VolumeMinValue, TransitionTime);
            AppView.SoundController.TweenParam(MusicVolumeParam, MusicEnabled ? DefaultMusicVolume : VolumeMinValue, TransitionTime);
            ExecutePlaceChanged();
        }

        protected override void OnFormStateChanged() {
            // Calls the execute step only when the force-disable result or the chain-opened flag
            // differs from the cached value, so repeated notifications start no new tweens.
            if(ForceDisable != GetIfForceDisable() || FormOpened != AppViewModel.Forms.FormsChainOpened.Value)
                ExecuteFormStateChanged();
        }
        
        protected bool GetIfForceDisable() {
            // Takes the first listed form that CheckIfFormInChain accepts; a result counts as a
            // match only when it differs from FormType.None.
            return ForceSoundDisableForms.FirstOrDefault(CheckIfFormInChain) != FormType.None;
        }

        protected override void ExecuteFormStateChanged() {
            ForceDisable = GetIfForceDisable();
            FormOpened = AppViewModel.Forms.FormsChainOpened.Value;
            // With the defaults: if a force-disable form is in the chain the target is
            // VolumeMinValue (-80); otherwise it is DefaultEnvVolume when IsFormOpened is false,
            // or EnvMidVolume (-20) when it is true.
            AppView.SoundController.TweenParam(EnvVolumeParam, ForceDisable ? VolumeMinValue : (!IsFormOpened ? DefaultEnvVolume : EnvMidVolume), TransitionTime);
        }

        protected override void OnPlaceChanged() {
            // If the place is unchanged, no tweens start.
            if(GetPlace() != CurrentPlace)
                ExecutePlaceChanged();
        }

        protected static Place GetPlace() {
            var mainSceneContext = AppViewModel<MainSceneManager>.Impl.TryGetContext();
            // With no main scene context available, the place counts as the loading scene.
            if(mainSceneContext == null)
                return Place.LoadingScene;

            return mainSceneContext.SectorActive ? Place.Sector : Place.Map;
        }

        protected override void ExecutePlaceChanged() {
            var place = GetPlace();
            // CurrentPlace is updated even when sound or music is off; the groups skipped below
            // are revisited when the settings change again.
            CurrentPlace = place;
            
            if (SoundEnabled) {
                // The first group whose State matches is raised. Example: at Map, with groups
                // Sector→"EnvSector" and Map→"EnvMap", EnvMap tweens to its default and EnvSector
                // to VolumeMinValue.
                var selected = EnvironmentPlaceGroups.FirstOrDefault(connection => connection.State == CurrentPlace);
                if (selected != null)
                    AppView.SoundController.TweenParam(selected.VolumeParamName, selected.DefaultVolume, TransitionTime);

                // Groups with empty names are skipped, and a group sharing the selected parameter
                // name is not muted, so places mapped to one parameter keep it up; with no match,
                // every named group is muted.
                foreach (var connection in EnvironmentPlaceGroups.Where(connection => !string.IsNullOrEmpty(connection.VolumeParamName) && (selected == null || connection.VolumeParamName != selected.VolumeParamName)))
                    AppView.SoundController.TweenParam(connection.VolumeParamName, VolumeMinValue, TransitionTime);
            }

            // Same selection and muting rules for music groups, gated by MusicEnabled instead of
            // SoundEnabled.
            if (MusicEnabled) {
                var selected = MusicPlaceGroups.FirstOrDefault(connection => connection.State == CurrentPlace);
                if (selected != null)
                    AppView.SoundController.TweenParam(selected.VolumeParamName, selected.DefaultVolume, TransitionTime);

                foreach (var connection in MusicPlaceGroups.Where(connection => !string.IsNullOrEmpty(connection.VolumeParamName) && (selected == null || connection.VolumeParamName != selected.VolumeParamName)))
                    AppView.SoundController.TweenParam(connection.VolumeParamName, VolumeMinValue, TransitionTime);
            }
        }
    }
}
