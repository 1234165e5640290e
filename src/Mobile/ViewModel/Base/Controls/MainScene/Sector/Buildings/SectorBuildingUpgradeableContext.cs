/*
 * Exposes a sector building's construction or upgrade state to the view: whether it is in
 * progress, the time left as text and as seconds, and a progress value from 0 to 1. UpdateDetails
 * runs the base update, then turns the per-tick normalization refresh on or off based on the scene
 * object's InProgress flag, so that RefreshOnNormalized keeps the time text current only while
 * construction runs. RefreshAnimation snapshots the progress and remaining seconds only when the
 * in-progress state flips, and records it in _wereInProgress. Between those flips,
 * RefreshBuildingProgress corrects ProgressValue only when it drifts noticeably.
 */
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Misc;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Common.SceneObjects;
using Assets.Core.Model.Gameplay.Static.Data;
using Assets.Core.Model.Gameplay.Units;
using UnityEngine;
using System;

namespace Assets.Mobile.ViewModel.Base.Controls.MainScene.Sector.Buildings
{
    public class SectorBuildingUpgradeableContext:SectorBuildingLeveledContext
    {
        /// <summary>
        /// Last construction state seen by RefreshAnimation; it also gates the drift correction in
        /// RefreshBuildingProgress.
        /// </summary>
        private bool _wereInProgress;
        public readonly BoolProperty InProgress = new BoolProperty();
		public readonly StringProperty LeftConstructionTime = new StringProperty();
        public readonly FloatProperty LeftConstructionSeconds = new FloatProperty();

        public readonly BoolProperty ResetProgress = new BoolProperty();
        public readonly FloatProperty ProgressValue = new FloatProperty();

        protected override void RefreshOnNormalized( UserReadGuard user )
        {
            // With no building bound there is nothing to count down, so the per-tick refresh is
            // switched off.
            if (_building.IsNull)
                Subscriber.DisableOnNormalized();
            else       
                RefreshBuildingProgress(_building.Get(user));
        }

        protected override void ResetDetails()
        {
            base.ResetDetails();
            InProgress.Set(false);
            Subscriber.DisableOnNormalized();
        }

        protected override void UpdateDetails( UserReadGuard user, SceneObject so )
        {
            base.UpdateDetails(user, so);

            // The ticking is enabled before the immediate refresh, so the time text is right at
            // once and then stays current each tick.
            if (so.InProgress)
            {
                Subscriber.EnableOnNormalized(user);
                InProgress.Set(true);
                RefreshBuildingProgress(so);
            }
            else
            {
                InProgress.Set(false);
                Subscriber.DisableOnNormalized();
            }


            // Cleared on every details update, whatever the construction state.
            ResetProgress.Set(false);

            // Runs after RefreshBuildingProgress, so on the update where construction starts,
            // _wereInProgress is still false and the progress is set here instead.
            RefreshAnimation(so);
        }

        protected virtual void RefreshBuildingProgress(SceneObject so)
        {
            var leftTime = so.ConstructionInfo.LeftTime;
            if (leftTime != null)
				LeftConstructionTime.Set(leftTime.Value.GetDateTimeString(DateFormatModes.Short));

            if (_wereInProgress)
            {
                // Progress is a percentage that is scaled to 0..1. For example, Progress 45 gives
                // 0.45: a current value of 0.40 differs by 0.05 and is kept, while 0.30 differs by
                // 0.15 and is replaced.
                if (so.ConstructionInfo.Progress != null
                    && Mathf.Abs(ProgressValue.Value - (float)so.ConstructionInfo.Progress.Value / 100.0f) >= 0.1f)
                {
                    ProgressValue.Set((float)so.ConstructionInfo.Progress.Value / 100.0f);
                }
            }
            
        }

        private void RefreshAnimation(SceneObject sceneObject)
        {
            if (sceneObject == null || sceneObject.ConstructionInfo == null)
                return; 

            var inProgress = sceneObject.ConstructionInfo.IsInProgress;
            // Only a change of state pushes new values; repeated calls in the same state leave
            // ProgressValue and LeftConstructionSeconds untouched.
            if (_wereInProgress != inProgress)
            {
                if (sceneObject.ConstructionInfo.Progress != null)
                {
                    ProgressValue.Set((float)sceneObject.ConstructionInfo.Progress.Value / 100.0f);
                }

                var leftTime = sceneObject.ConstructionInfo.LeftTime;
                if (leftTime != null)
                {
                    LeftConstructionSeconds.Set((float)leftTime.Value.TotalSeconds);
                }

                _wereInProgress = inProgress;
            }
        }
    }
}
