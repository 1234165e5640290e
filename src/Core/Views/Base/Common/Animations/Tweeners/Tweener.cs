/*
 * Play overloads store whatever of from, to and duration they get and call Begin, which rewinds
 * the clock, raises the start handlers and shows the start value. Update then advances _elapsed
 * each frame, maps it by style, hands the value to TweenValue and, once a non-looping style ends,
 * stops and raises the finished handlers. OnEnable or Start may call Play themselves by run type.
 * TweenValue runs only while ValidTarget holds, so without a target frames are skipped but the
 * clock still runs.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Core.Views.Base.Common.Animations.Tweeners
{
    /// <summary>
    /// Base of the tweens: runs a progress from 0 to 1 (or back, for PlayReverse) over Duration
    /// seconds by TweenStyle and hands each step to TweenValue. Subclasses map the progress onto
    /// their target, through the Curve with GetEvaluatedValue.
    /// </summary>
    public abstract class Tweener : MonoBehaviour, ITween
    {
        [SerializeField]
        protected Vector3 _from;
        [SerializeField]
        protected Vector3 _to;
        [SerializeField]
        protected float _duration = 1f;
        [SerializeField]
        protected TweenStyle _style;
        [SerializeField]
        protected TweenRunType _runType;
        [SerializeField]
        protected bool _ignoreTimeScale;

        /// <summary>
        /// Maps the progress; without one the progress is used as it is.
        /// </summary>
        public AnimationCurve Curve;

        /// <summary>
        /// When set, disabling the object stops the tween and rewinds it to its start.
        /// </summary>
        public bool ResetOnDisable = true;

        /// <summary>
        /// Start and finished subscribers, called in the order added; a one-shot entry is dropped
        /// the first time its list is raised.
        /// </summary>
        private readonly List<Handler> _onStart = new List<Handler>();
        private readonly List<Handler> _onFinished = new List<Handler>();
        /// <summary>
        /// Seconds run since the last Begin, Reset or rewinding OnDisable.
        /// </summary>
        private float _elapsed;
        private float _lastRealTime;
        /// <summary>
        /// Direction of the last Begin; when false each shown value is mirrored to 1 - value, so
        /// PlayReverse runs from 1 to 0.
        /// </summary>
        private bool _forward = true;

        private struct Handler
        {
            public Action Callback;
            public bool OneShot;
        }

        #region ITween

        public TweenStyle TweenStyle
        {
            get { return _style; }
        }

        public bool IgnoreTimeScale
        {
            get { return _ignoreTimeScale; }
        }

        public float Duration
        {
            get { return _duration; }
        }

        public abstract void TweenValue(float floatPercentage);

        public abstract bool ValidTarget();

        #endregion

        public bool Running { get; private set; }

        /// <summary>
        /// True while the object is active in the scene, so a Play would run.
        /// </summary>
        public bool IsActive
        {
            get { return gameObject.activeInHierarchy; }
        }

        #region Play

        public void Play()
        {
            Begin(true);
        }

        public void PlayReverse()
        {
            Begin(false);
        }

        public void Play(Vector3 to)
        {
            _to = to;
            Play();
        }

        public void Play(Vector3 from, Vector3 to)
        {
            _from = from;
            _to = to;
            Play();
        }

        public void Play(float duration, Vector3 to)
        {
            _duration = duration;
            Play(to);
        }

        public void Play(float duration, Vector3 from, Vector3 to)
        {
            _duration = duration;
            Play(from, to);
        }

        public void Stop()
        {
            Running = false;
        }

        /// <summary>
        /// Stops the tween and shows the value at floatPercentage at once.
        /// </summary>
        public void TweenImmediately(float floatPercentage)
        {
            Running = false;
            if (ValidTarget())
            {
                TweenValue(floatPercentage);
            }
        }

        /// <summary>
        /// Rewinds to the start of the current direction and shows that value.
        /// </summary>
        public void Reset()
        {
            _elapsed = 0;
            if (ValidTarget())
            {
                TweenValue(_forward ? 0 : 1);
            }
        }

        #endregion

        #region Subscribers

        public void AddOnStart(Action callback, bool oneShot = false)
        {
            _onStart.Add(new Handler { Callback = callback, OneShot = oneShot });
        }

        public void AddOnFinished(Action callback, bool oneShot = false)
        {
            _onFinished.Add(new Handler { Callback = callback, OneShot = oneShot });
        }

        public void ClearSubscribers()
        {
            _onStart.Clear();
            _onFinished.Clear();
        }

        private static void Raise(List<Handler> handlers)
        {
            // A copy, so handlers may subscribe or play again while being called.
            var current = handlers.ToArray();
            // One-shot entries leave the list before any callback runs, so a callback that raises
            // again cannot call them twice; a handler added during the loop is not in the copy and
            // first runs on the next raise.
            handlers.RemoveAll(h => h.OneShot);
            foreach (var handler in current)
            {
                if (handler.Callback != null)
                {
                    handler.Callback();
                }
            }
        }

        #endregion

        protected float GetEvaluatedValue(float floatPercentage)
        {
            return Curve != null ? Curve.Evaluate(floatPercentage) : floatPercentage;
        }

        #region MonoBehaviour

        protected virtual void OnEnable()
        {
            if (_runType == TweenRunType.OnEnable)
            {
                Play();
            }
        }

        protected virtual void Start()
        {
            if (_runType == TweenRunType.OnStart)
            {
                Play();
            }
        }

        protected virtual void OnDisable()
        {
            if (ResetOnDisable)
            {
                // No value is shown here: the target keeps its last frame until the next Play or
                // Reset.
                Stop();
                _elapsed = 0;
            }
        }

        protected void Update()
        {
            if (!Running)
            {
                return;
            }

            var now = Time.realtimeSinceStartup;
            // Real time keeps running while Time.timeScale is 0, so a tween that ignores the time
            // scale still advances during a pause, while a scaled one stalls.
            _elapsed += _ignoreTimeScale ? now - _lastRealTime : Time.deltaTime;
            _lastRealTime = now;

            // A zero or negative duration makes progress huge, so a plain tween ends on its first
            // frame at 1 and a ping-pong ends at 0.
            var progress = _duration > 0 ? _elapsed / _duration : float.MaxValue;
            bool finished;
            float value;
            switch (_style)
            {
                case TweenStyle.Loop:
                    finished = false;
                    // Example: duration 2 and elapsed 3 give progress 1.5 and value 0.5; a loop
                    // never sets finished, so its finished handlers never run.
                    value = _duration > 0 ? progress % 1f : 1f;
                    break;
                case TweenStyle.PingPong:
                    finished = progress >= 2f;
                    // Rises to 1 over the first duration and falls back over the second; progress
                    // 1.5 gives 0.5, and on finishing it lands at 0, the start.
                    value = finished ? 0f : (progress <= 1f ? progress : 2f - progress);
                    break;
                default:
                    finished = progress >= 1f;
                    value = finished ? 1f : progress;
                    break;
            }

            if (ValidTarget())
            {
                TweenValue(_forward ? value : 1f - value);
            }

            if (finished)
            {
                Running = false;
                Raise(_onFinished);
            }
        }

        #endregion

        private void Begin(bool forward)
        {
            _forward = forward;
            _elapsed = 0;
            _lastRealTime = Time.realtimeSinceStartup;
            Running = true;
            // Start handlers run after Running is set but before the start value is shown, so a
            // handler that calls Stop still leaves the start value on the target.
            Raise(_onStart);

            if (ValidTarget())
            {
                TweenValue(_forward ? 0 : 1);
            }
        }
    }
}
