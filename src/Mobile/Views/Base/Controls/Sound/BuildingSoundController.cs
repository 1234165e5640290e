/*
 * Plays construction sounds for one building by reacting to its BuildAnimator events. Started and
 * in-progress events silence the building's own players and play the Start or Progress track on
 * AnimationPlayer. In a full sequence, the in-progress event also schedules the Finish track after
 * a delay. When the animation ends, building players that were silenced are re-enabled and played.
 * Handlers are attached in OnEnable and detached in OnDisable, which also stops any pending
 * delayed Finish track.
 */
using System.Collections;
using System.Collections.Generic;
using Assets.Core.Views.Base.Common.Bindings;
using Assets.Core.Dependencies.Logging;
using Assets.Core.Views.Base.Sound;
using UnityEngine;
using Assets.Mobile.Views.Base.Controls.MainScene.Sector.Building;


namespace Assets.Mobile.Views.Base.Controls.Sound
{
    public class BuildingSoundController : MonoBehaviour
    {
        #region static
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Values double as track indexes for TryPlayTrack: Start is 0, Progress 1, Finish 2.
        /// </summary>
        public enum AnimationPart
        {
            Start,
            Progress,
            Finish
        }
        #endregion

        public SectorBuildingControl BuildingControl;
        public MusicPlayer AnimationPlayer;
        public BuildAnimator BuildAnimator;
        public List<MusicPlayer> BuildingPlayers;

        /// <summary>
        /// Set by each ConstructionStarted event; it decides whether the next in-progress event
        /// schedules the Finish track itself.
        /// </summary>
        private bool _fullSequenceInitiated;

        protected void Awake()
        {
            if (BuildAnimator == null)
            {
                // Only a warning is logged; with no animator, OnEnable subscribes to nothing, so
                // this component stays silent.
                Log.Warn("Required BuildAnimator is missing.", null, gameObject);
            }
        }

        protected void OnEnable()
        {
            if (BuildAnimator != null)
            {
                BuildAnimator.ConstructionStarted += OnConstructionStarted;
                BuildAnimator.ConstructionInProgress += OnConstructionInProgress;
                BuildAnimator.ConstructionFinished += OnConstructionFinished;
                BuildAnimator.AnimationFinished += OnAnimationfinished;
            }
        }

        protected void OnDisable()
        {
            if (BuildAnimator != null)
            {
                BuildAnimator.ConstructionStarted -= OnConstructionStarted;
                BuildAnimator.ConstructionInProgress -= OnConstructionInProgress;
                BuildAnimator.ConstructionFinished -= OnConstructionFinished;
                BuildAnimator.AnimationFinished -= OnAnimationfinished;
            }
            // Cancels a pending PlayAnimationWithDelay so a Finish track cannot play after this
            // component is disabled.
            StopAllCoroutines();
        }

        private void OnConstructionStarted(bool full)
        {
            _fullSequenceInitiated = full;

            StopBuildingActivePlayers();
            AnimationPlayer.TryPlayTrack((int)AnimationPart.Start);
        }

        private void OnConstructionInProgress(float delay)
        {
            StopBuildingActivePlayers();
            AnimationPlayer.TryPlayTrack((int)AnimationPart.Progress);
            // Without a full sequence, the Finish track comes only from the ConstructionFinished
            // event.
            if (_fullSequenceInitiated)
            {
                StartCoroutine(PlayAnimationWithDelay((int)AnimationPart.Finish, delay));
            }
        }

        private void OnConstructionFinished()
        {
            AnimationPlayer.TryPlayTrack((int)AnimationPart.Finish);
        }

        private void OnAnimationfinished()
        {
            // Only players that are currently disabled and whose objects are active both locally
            // and in the hierarchy are re-enabled and played; null, already enabled or inactive
            // players are skipped.
            foreach (var buildingPlayer in BuildingPlayers)
            {
                //player did not produce sound
                if (buildingPlayer == null ||
                    buildingPlayer.enabled ||
                    !buildingPlayer.gameObject.activeSelf ||
                    !buildingPlayer.gameObject.activeInHierarchy)
                {
                    continue;
                }
                buildingPlayer.enabled = true;
                buildingPlayer.Play();
            }
        }

        private void StopBuildingActivePlayers()
        {
            // Disables every enabled player so the building's own sounds give way to the
            // construction tracks; the animation-finished handler turns them back on.
            foreach (var buildingPlayer in BuildingPlayers)
            {
                //player did not produce sound
                if (buildingPlayer == null || !buildingPlayer.enabled)
                {
                    continue;
                }
                buildingPlayer.enabled = false;
            }
        }

        private IEnumerator PlayAnimationWithDelay(int animationPart, float delay)
        {
            yield return new WaitForSeconds(delay);
            // Checked after the wait because the player's object may have been deactivated during
            // the delay.
            if (!AnimationPlayer.gameObject.activeInHierarchy || !AnimationPlayer.gameObject.activeSelf)
            {
                yield break;
            }
            AnimationPlayer.TryPlayTrack(animationPart);
        }
    }
}
