/*
 * Calls Callback repeatedly on the Unity main thread through a coroutine on this component.
 * StartTimer launches the loop, StopTimer ends it, and Dispose only stops it. The callback fires
 * once right away and then after each wait of the interval.
 */
using System;
using System.Collections;
using UnityEngine;

namespace Assets.Core.Dependencies.CommonIntervalTimer
{
    public class CorutineIntervalTimer : MonoBehaviour, IDisposable, IIntervalTimer
    {
        #region private members

        private bool _isStarted;
        private int _intervalInSeconds;
        private Coroutine _coroutine;

        #endregion

        #region implimentation of IIntervalTimer

        public Action Callback { get; set; }
        public int Interval
        {
            // The interval is stored in whole seconds, so the millisecond setter truncates: 1500
            // becomes 1 and reads back as 1000, and any value under 1000 becomes 0.
            get { return (int)TimeSpan.FromSeconds(_intervalInSeconds).TotalMilliseconds; }
            set { _intervalInSeconds = (int)TimeSpan.FromMilliseconds(value).TotalSeconds; }
        }

        public void StartTimer()
        {
            if (_isStarted)
            {
                return;
            }

            _isStarted = true;
            _coroutine = StartCoroutine(IntervalAction());
        }

        public void StopTimer()
        {
            if (!_isStarted)
            {
                return;
            }

            _isStarted = false;
            if (_coroutine != null) StopCoroutine(_coroutine);
        }

        private IEnumerator IntervalAction()
        {
            // Callback is checked only once, here. If it is null, the loop never runs, yet
            // _isStarted stays true, so StartTimer does nothing until StopTimer has been called.
            if (Callback == null)
            {
                yield break;
            }

            while (_isStarted)
            {
                Callback();
                yield return new WaitForSeconds(_intervalInSeconds);
            }
        }

        #endregion

        #region implementation of IDisposable

        public void Dispose()
        {
            StopTimer();
        }

        #endregion
    }
}
