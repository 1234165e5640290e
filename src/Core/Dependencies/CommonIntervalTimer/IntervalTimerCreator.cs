/*
 * Each call makes a new GameObject that survives scene loads and holds a configured coroutine
 * timer. The timer is returned unstarted, so the caller must call StartTimer.
 */
using System;
using UnityEngine;

namespace Assets.Core.Dependencies.CommonIntervalTimer
{
    public static class IntervalTimerCreator
    {
        public static IIntervalTimer Create(Action callback, int intervalInMs)
        {
            var go = new GameObject("CorutineIntervalTimer");
            UnityEngine.Object.DontDestroyOnLoad(go);
            var timer = go.AddComponent<CorutineIntervalTimer>();
            timer.Callback = callback;
            timer.Interval = intervalInMs;

            return timer;
        }
    }
}
