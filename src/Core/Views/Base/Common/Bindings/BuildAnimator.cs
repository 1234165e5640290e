/*
 * Drives a building's construction animation from bound view-model values: a level string, an
 * in-progress flag and a just-built flag, plus a separate flag that triggers a finishing material
 * effect. The level picks an AnimationLevel entry, whose Animator is shown, played through its
 * Start, Building and End states, and hidden again by a timed coroutine. Init sets the starting
 * state when the component is enabled or bound, and OnBuildingChanged reacts to later changes of
 * level or progress. Events report start, progress length, finish and hiding to listeners, while
 * another coroutine swaps renderer materials and animates a shader value for the finish effect.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.Views.Base.Common.Bindings;
using Assets.Core.Views.Base.Common.Bindings.Core;

using Assets.Core.Dependencies.Utility;

using Assets.Core.Views.Base.Common.Animations;
using UnityEngine;


namespace Assets.Core.Views.Base.Common.Bindings
{
    public class BuildAnimator : Binding, IAnimatorControl
    {
        /// <summary>
        /// These names serve as animator state names for Play, CrossFade and IsName, and End and
        /// ForceEnd also serve as bool parameter names for SetBool.
        /// </summary>
        private const string StartAnim = "Start";
        private const string BuildingAnim = "Building";
        private const string EndAnim = "End";
        private const string ForceEndAnim = "ForceEnd";

        public BindingPath InProgress;
        public BindingPath JustBuilt;
        /// <summary>
        /// Level ranges used to choose the animator; see GetAnimatorState for how entries are
        /// matched.
        /// </summary>
        public List<AnimationLevel> Animators;

        private Property<string> _level;
        private Property<bool> _inProgress;
        private Property<bool> _justBuilt;

        /// <summary>
        /// Level last parsed from the level property; OnBuildingChanged compares the new value
        /// against it to detect a level change.
        /// </summary>
        private int _curLevel;
        /// <summary>
        /// Most recent finish coroutine, kept so PlayBuildAnimation can stop a pending hide before
        /// restarting the animation.
        /// </summary>
        private Coroutine _coroutine;

        [Serializable]
        public struct AnimationLevel
        {
            public Animator Animator;
            public int MinLevel;
            public int MaxLevel;

            public Animator FinishVFXAnimator;
            public Material MaterialToChange;
            public Renderer[] MaterialChangingRenderers;
            /// <summary>
            /// Start and end values for the shader property named by FinishVFXShaderPropertyName,
            /// interpolated over FinishVFXPlayTime seconds after waiting FinishVFXDelay seconds.
            /// </summary>
            public float FinishVFXMinRange;
            public float FinishVFXMaxRange;
            public float FinishVFXDelay;
            public float FinishVFXPlayTime;
        }

        public event Action<bool> ConstructionStarted;
        /// <summary>
        /// The argument is a duration in seconds: the Building clip length once Start has played,
        /// or 0 when Init resumes a build already in progress.
        /// </summary>
        public event Action<float> ConstructionInProgress;
        public event Action ConstructionFinished;
        public event Action AnimationFinished;

        // VFX
        private Property<bool> _finishEffect;
        public string FinishVFXShaderPropertyName = "_Offset";
        public BindingPath FinishEffect = new BindingPath("FreeBoostClicker.TriggerHide");
        private List<Material> _savedMaterials;
        
        protected override void RegisterPaths()
        {
            base.RegisterPaths();

            RegisterPath(ref InProgress);
            RegisterPath(ref JustBuilt);
            RegisterPath(ref FinishEffect);
        }
        
        protected override void OnEnabled()
        {
            base.OnEnabled();
            Init();
        }

        protected override void Bind()
        {
            _level = FindProperty<string>(Path);
            // Level and progress changes share one handler, which rereads both values each time.
            if (_level != null) _level.OnChange += OnBuildingChanged;

            _inProgress = FindProperty<bool>(InProgress);
            if (_inProgress != null) _inProgress.OnChange += OnBuildingChanged;

            // The just-built flag is only read during Init; it is not subscribed, so later changes
            // to it trigger nothing by themselves.
            _justBuilt = FindProperty<bool>(JustBuilt);

            _finishEffect = FindProperty<bool>(FinishEffect);
            if (_finishEffect != null) _finishEffect.OnChange += OnFinishEffectChanged;
            
            // Init returns early unless all three properties were found, so it can run both here
            // and from OnEnabled.
            Init();
        }

        protected override void Unbind()
        {
            if (_level != null)
                _level.OnChange -= OnBuildingChanged;

            if (_inProgress != null)
                _inProgress.OnChange -= OnBuildingChanged;

            if (_finishEffect != null)
                _finishEffect.OnChange -= OnFinishEffectChanged;
        }

        /// <summary>
        /// Sets the starting state from current values: an in-progress build that was just bought
        /// replays Start; any other in-progress build shows the Building state and reports progress
        /// 0; a finished, just-built level plays Start with ForceEnd set and hides after the Start
        /// plus End clip lengths; anything else hides the animator at once.
        /// </summary>
        private void Init()
        {
            if (_level == null || _inProgress == null || _justBuilt == null) return;

            // A null or empty level counts as 0; a non-numeric string makes int.Parse throw.
            _curLevel = !string.IsNullOrEmpty(_level.Value) ? int.Parse(_level.Value) : 0;

            var animator = GetAnimator(_curLevel);
            if (_inProgress.Value)
            {
                if (_justBuilt.Value) // buying new level
                {
                    PlayBuildAnimation(animator, false);
                }
                else
                {
                    animator.gameObject.SetActive(true);
                    animator.Play(BuildingAnim);
                    if (ConstructionInProgress != null) ConstructionInProgress(0);
                }
            }
            else
            {
                // level props was initialized already
                if (_justBuilt.Value)
                {
                    PlayBuildAnimation(animator, false);
                    animator.SetBool(ForceEndAnim, true);
                    _coroutine = StartCoroutine(FinishCoroutine(animator, animator.GetAnimationCliplength(StartAnim) + animator.GetAnimationCliplength(EndAnim)));
                }
                else
                {
                    StopAnimation(animator);
                }
            }
        }

        /// <summary>
        /// If the current animator is active and sits in Building, or in Start once progress has
        /// ended, it cross-fades to End over 0.1 seconds, raises ConstructionFinished and hides
        /// after the End clip length. Otherwise, at an unchanged level an in-progress build
        /// restarts Start; after a level change with no build running, the new level plays Start
        /// with ForceEnd and hides after Start plus End; a level change during a build only updates
        /// _curLevel.
        /// </summary>
        private void OnBuildingChanged()
        {
            if (_level == null || _inProgress == null) return;

            var inProgress = _inProgress.Value;
            var levelIndex = !string.IsNullOrEmpty(_level.Value) ? int.Parse(_level.Value) : 0;
            // For example, going from level "2" to "3" sets force, while a progress change at the
            // same level leaves it false.
            var force = _curLevel != levelIndex;
            _curLevel = levelIndex;
            var animator = GetAnimator(_curLevel);

            if (animator.isActiveAndEnabled)
            {
                var state = animator.GetCurrentAnimatorStateInfo(0);
                // Operator precedence groups this as Building, or (Start and not in progress).
                if (state.IsName(BuildingAnim) || state.IsName(StartAnim) && !inProgress)
                {
                    animator.SetBool(EndAnim, false);
                    animator.SetBool(ForceEndAnim, false);
                    animator.CrossFade(EndAnim, 0.1f);

                    if (ConstructionFinished != null) ConstructionFinished();
                    _coroutine = StartCoroutine(FinishCoroutine(animator, animator.GetAnimationCliplength(EndAnim)));
                    return;
                }
            }

            if (!force)
            {
                if (inProgress) PlayBuildAnimation(animator, false);
            }

            if (force && !inProgress)
            {
                PlayBuildAnimation(animator, false);
                animator.SetBool(ForceEndAnim, true);

                _coroutine = StartCoroutine(FinishCoroutine(animator, animator.GetAnimationCliplength(StartAnim) + animator.GetAnimationCliplength(EndAnim)));
            }
        }

        /// <summary>
        /// Only a change to true starts the effect; a change back to false does nothing.
        /// </summary>
        private void OnFinishEffectChanged()
        {
            if(_finishEffect.Value)
                PlayFinishVFXAnimation();
        }

        /// <summary>
        /// Activates the object, stops any pending hide so it cannot deactivate the restarted
        /// animation, plays Start, and schedules ConstructionInProgress for when the Start clip
        /// would end. The End bool is set to full, and every caller here passes false.
        /// </summary>
        private void PlayBuildAnimation(Animator animator, bool full)
        {
            animator.gameObject.SetActive(true);

            if (_coroutine != null) StopCoroutine(_coroutine);

            animator.Play(StartAnim);

            if (ConstructionStarted != null) ConstructionStarted(full);

            var delay = animator.GetAnimationCliplength(StartAnim);
            // This coroutine is not stored in _coroutine, so a later restart does not stop it.
            StartCoroutine(RiseEventConstructionInProgress(delay, animator.GetAnimationCliplength(BuildingAnim)));

            animator.SetBool(EndAnim, full);
        }

        /// <summary>
        /// Waits the given seconds, then raises AnimationFinished and deactivates the animator's
        /// object.
        /// </summary>
        private IEnumerator FinishCoroutine(Animator animator, float length)
        {
            yield return new WaitForSeconds(length);

            StopAnimation(animator);
        }

        private void StopAnimation(Animator animator)
        {
            if (AnimationFinished != null) AnimationFinished();
            animator.gameObject.SetActive(false);
        }

        /// <summary>
        /// Returns the first entry, in list order, whose MaxLevel is 0 or whose inclusive range
        /// holds the level, so a MaxLevel of 0 matches any level. For example, with entries 1–3 and
        /// 4–6, level 5 gives the second entry, while level 9 matches neither and falls back to the
        /// first. An empty list makes the indexer throw.
        /// </summary>
        private AnimationLevel GetAnimatorState(int level)
        {
            for (int i = 0; i < Animators.Count; i++)
            {
                var state = Animators[i];

                if (state.MaxLevel == 0) return state;
                if (state.MinLevel <= level && state.MaxLevel >= level) return state;
            }

            return Animators[0];
        }

        private Animator GetAnimator(int level)
        {
            return GetAnimatorState(level).Animator;
        }

        private IEnumerator RiseEventConstructionInProgress(float delay, float lenght)
        {
            yield return new WaitForSeconds(delay);

            if (ConstructionInProgress != null) ConstructionInProgress(lenght);
        }

        private void RiseEventWithDelay(float delay, Action action)
        {
            StartCoroutine(RiseEventWithDelayCoroutine(delay, action));
        }

        private IEnumerator RiseEventWithDelayCoroutine(float delay, Action action)
        {
            yield return new WaitForSeconds(delay);
            if (action != null) action();
        }

        /// <summary>
        /// Exposes the component's enabled flag through IAnimatorControl.
        /// </summary>
        public bool EnabledAnimationControl
        {
            get { return enabled; }
            set { enabled = value; }
        }
        
        #region Additional effects
        
        /// <summary>
        /// Returns any earlier saved list to the pool, saves each renderer's current material in
        /// order, swaps in MaterialToChange, plays End on the VFX animator if one is set, and
        /// starts the shader coroutine. The context menu entry lets it be run from the inspector.
        /// </summary>
        [ContextMenu("PLAYVFX")]
        private void PlayFinishVFXAnimation()
        {
            if (_savedMaterials != null)
            {
                ListPool<Material>.Release(_savedMaterials);
                _savedMaterials = null;
            }

            _savedMaterials = ListPool<Material>.Get();

            var state = GetAnimatorState(_curLevel);
            
            foreach (var incomingMaterialChangingRenderer in state.MaterialChangingRenderers)
            {
                _savedMaterials.Add(incomingMaterialChangingRenderer.material);
                incomingMaterialChangingRenderer.material = state.MaterialToChange;
            }

            if (state.FinishVFXAnimator)
            {
                state.FinishVFXAnimator.gameObject.SetActive(true);
                state.FinishVFXAnimator.Play(EndAnim);
            }

            StartCoroutine(PlayFinishVFXAnimationCoroutine(state.FinishVFXDelay, state.FinishVFXPlayTime, state));
        }

        /// <summary>
        /// Restores saved materials by index, so the entry for _curLevel must have the same
        /// renderers in the same order as when PlayFinishVFXAnimation saved them.
        /// </summary>
        private void RevertMaterials()
        {
            if(_savedMaterials == null) return;
            
            var state = GetAnimatorState(_curLevel);
            
            for (int i = 0; i < state.MaterialChangingRenderers.Length; i++)
            {
                var incomingMaterialChangingRenderer = state.MaterialChangingRenderers[i];
                incomingMaterialChangingRenderer.material = _savedMaterials[i];
            }
        }
        
        /// <summary>
        /// After the delay, sets the shader float once per frame from the fraction of time elapsed;
        /// for example, with a range of 0 to 2 and a time of 1, the value is 1 at 0.5 seconds. The
        /// materials are then restored and the VFX animator is hidden.
        /// </summary>
        private IEnumerator PlayFinishVFXAnimationCoroutine(float delay, float time, AnimationLevel state)
        {
            yield return new WaitForSeconds(delay);
            // Because f stays below time, the last value set lies just short of FinishVFXMaxRange.
            for (float f = 0; f < time; f += Time.deltaTime)
            {
                yield return new WaitForEndOfFrame();
                
                for (int i = 0; i < state.MaterialChangingRenderers.Length; i++)
                {
                    state.MaterialChangingRenderers[i].material.SetFloat(FinishVFXShaderPropertyName,
                        Mathf.Lerp(state.FinishVFXMinRange, state.FinishVFXMaxRange, f / time));
                }
            }

            RevertMaterials();

            if (state.FinishVFXAnimator)
            {
                state.FinishVFXAnimator.gameObject.SetActive(false);
            }
        }
        
        #endregion
    }
}
