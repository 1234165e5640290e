/*
 * Keeps animations from restarting when they are disabled and enabled again. Before disabling, it
 * saves each animator's layer 0 state hash and normalized time, and on enable it replays that
 * state at the saved time. Pause and Play do the same while switching the animators off and on.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Core.Views.Base.Common.Animations
{
    public class AnimationPause : Misc.ActivatingPreEventBehaviour
    {
        #region Fields

        public Animator[] Animators;

        /// <summary>
        /// Keyed by animator, so a second save before a restore overwrites the earlier state.
        /// </summary>
        private readonly Dictionary<Animator, AnimPauseState> _currentPausedStates = new Dictionary<Animator, AnimPauseState>();

        #endregion

        #region Unity Methods

        protected virtual void OnEnable()
        {
            RestoreAnimState();
        }

        protected override void OnPreDisabling()
        {
            SaveAnimState();
        }

        #endregion

        #region Members

        [ContextMenu("Pause")]
        public void Pause()
        {
            foreach (var anim in Animators)
            {
                anim.enabled = false;
            }
            SaveAnimState();
        }

        public virtual void SaveAnimState()
        {
            foreach (var anim in Animators)
            {
                // Destroyed animators compare as false in Unity and are skipped.
                if (!anim)
                    continue;

                var currState = anim.GetCurrentAnimatorStateInfo(0);
                _currentPausedStates[anim] = new AnimPauseState
                {
                    Hash = currState.fullPathHash,
                    NormalizedTime = currState.normalizedTime
                };
            }
        }

        [ContextMenu("Play")]
        public void Play()
        {
            foreach (var anim in Animators)
            {
                anim.enabled = true;
            }
            RestoreAnimState();
        }

        public virtual void RestoreAnimState()
        {
            foreach (var pair in _currentPausedStates)
            {
                if (pair.Key)
                    pair.Key.Play(pair.Value.Hash, 0, pair.Value.NormalizedTime);
            }
            // Cleared after replaying, so a saved state is restored only once.
            _currentPausedStates.Clear();
        }

        #endregion

        #region Types

        private class AnimPauseState
        {
            public int Hash;
            public float NormalizedTime;
        }

        #endregion
    }
}
