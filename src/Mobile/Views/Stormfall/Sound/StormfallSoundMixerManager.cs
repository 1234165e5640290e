/*
 * Sets mixer parameters from where the player is. GetPlace maps the current scene, whether the
 * sector is active, and any open dragon forms to a Place, and each Place selects entries from the
 * music and environment groups. ExecutePlaceChanged tweens the selected entry's parameter to
 * VolumeMaxValue and every other named parameter to VolumeMinValue. Settings changes switch the
 * sound and music parameters on or off and then reapply the place. Form changes lower the
 * environment parameter to VolumeMidValue while a form is open. Every tween takes TransitionTime.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Navigation;
using Assets.Core.Views.Base.Common;
using Assets.Mobile.ViewModel.Base.Controls.MainScene;
using Assets.Mobile.ViewModel.Base.Managers;
using Assets.Mobile.Views.Stormfall.MainScene.Sector.Building;
using Assets.Mobile.ViewModel.Stormfall.Controls.MainScene.Sector;
using UnityEngine;

namespace Assets.Mobile.Views.Stormfall.Sound
{
    public class StormfallSoundMixerManager : SoundMixerManager
    {
        public enum Place
        {
            None,
            Sector,
            Map,
            Battle
        }

        [Serializable]
        public class PlaceConnection
        {
            public Place State;
            public string VolumeParamName;
        }

        /// <summary>
        /// VolumeMinValue is used for parameters that are switched off or deselected,
        /// VolumeMidValue for the environment under an open form, and VolumeMaxValue otherwise.
        /// VolumeMaxValue defaults to 0.
        /// </summary>
        [Header("Volume")]
        public float VolumeMinValue = -80;

        public float VolumeMidValue = -10;

        public float VolumeMaxValue;

        public float TransitionTime = 1f;

        public List<PlaceConnection> MusicPlaceGroups;

        public List<PlaceConnection> EnvironmentPlaceGroups;

        public string MusicVolumeParam;

        public string SoundVolumeParam;

        public string EnvVolumeParam;

        public string UiVolumeParam;

        public Place CurrentPlace { get; private set; }


        protected override void OnPlaceChanged()
        {
            // Reacts only when the place differs from the stored one, so repeated notifications
            // for the same place do not restart the tweens.
            if (GetPlace() != CurrentPlace)
            {
                ExecutePlaceChanged();
            }
        }

        protected static Place GetPlace()
        {
            var currentPlace = Place.None;

            // Dragon forms are checked first, so they count as Battle even on the main scene.
            if (CheckIfDragon())
            {
                currentPlace = Place.Battle;
            }
            else if (AppViewModel.AppView.CurrentScene == SceneId.Main || AppViewModel.AppView.CurrentScene == SceneId.MainSync)
            {
                MainSceneContext context;

                // With no main scene context yet, the place stays None.
                if ((context = AppViewModel<MainSceneManager>.Impl.TryGetContext(null)) != null)
                {
                    currentPlace = context.SectorActive ? Place.Sector : Place.Map;
                }
            }
            else if (AppViewModel.AppView.CurrentScene == SceneId.BattleGround)
            {
                currentPlace = Place.Battle;
            }
            return currentPlace;
        }

        protected override void OnFormStateChanged()
        {
            // On each form change the place is checked first, then the environment volume is set.
            OnPlaceChanged();
            ExecuteFormStateChanged();
        }

        private static bool CheckIfDragon()
        {
            // A dragon form anywhere in the current chain counts, not only the topmost one.
            return AppViewModel.Forms.CurrentForm != null && AppViewModel.Forms.CurrentChain.Any(state => state.Type == FormType.DragonInfoForm || state.Type == FormType.DragonAbilitiesSelectForm || state.Type == FormType.DragonAbilityInfoForm);
        }

        protected override void ExecuteFormStateChanged()
        {
            // With a form open the target is VolumeMidValue, by default -10. Otherwise it is
            // VolumeMaxValue.
            SoundMixerController.TweenParam(EnvVolumeParam, !IsFormOpened ? VolumeMaxValue : VolumeMidValue, TransitionTime);
        }

        /// <summary>
        /// Does nothing, so these volumes change only through the settings, place and form
        /// handlers.
        /// </summary>
        protected override void InitVolumeParams()
        {
        }

        protected override void ExecuteSettingsChanged()
        {
            SoundMixerController.TweenParam(SoundVolumeParam, !SoundEnabled ? VolumeMinValue : VolumeMaxValue, TransitionTime);
            SoundMixerController.TweenParam(MusicVolumeParam, !MusicEnabled ? VolumeMinValue : VolumeMaxValue, TransitionTime);
            ExecutePlaceChanged();
        }

        protected override void ExecutePlaceChanged()
        {
            // Stored before the checks below, so a place change while sound is off is still
            // recorded; settings changes reapply the place groups.
            CurrentPlace = GetPlace();

            if (SoundEnabled)
            {
                // Takes the first entry whose State matches. When the place has no entry, nothing
                // is raised and every named entry is lowered.
                var selected = EnvironmentPlaceGroups.FirstOrDefault(connection => connection.State == CurrentPlace);

                if (selected != null)
                {
                    SoundMixerController.TweenParam(selected.VolumeParamName, VolumeMaxValue, TransitionTime);
                }

                bool Func(PlaceConnection connection)
                {
                    // Skips entries with an empty parameter name and entries that share the
                    // selected parameter name. A parameter listed for several places is therefore
                    // not lowered right after it was raised.
                    return !string.IsNullOrEmpty(connection.VolumeParamName) && (selected == null || connection.VolumeParamName != selected.VolumeParamName);
                }

                foreach (var deselected in EnvironmentPlaceGroups.Where(Func))
                {
                    SoundMixerController.TweenParam(deselected.VolumeParamName, VolumeMinValue, TransitionTime);
                }
            }

            // Handled the same way as the environment groups. While music is off, these parameters
            // keep their values and only MusicVolumeParam sits at VolumeMinValue.
            if (MusicEnabled)
            {
                var selected = MusicPlaceGroups.FirstOrDefault(connection => connection.State == CurrentPlace);

                if (selected != null)
                {
                    SoundMixerController.TweenParam(selected.VolumeParamName, VolumeMaxValue, TransitionTime);
                }

                bool Func(PlaceConnection connection)
                {
                    return !string.IsNullOrEmpty(connection.VolumeParamName) && (selected == null || connection.VolumeParamName != selected.VolumeParamName);
                }

                foreach (var deselected in MusicPlaceGroups.Where(Func))
                {
                    SoundMixerController.TweenParam(deselected.VolumeParamName, VolumeMinValue, TransitionTime);
                }
            }
        }
    }
}
