using System;
using System.Collections;
using System.Collections.Generic;
using Assets.Core.Dependencies.CoroutineThreading.Delegates;
using Assets.Core.Dependencies.Utility;
using UnityEngine;

namespace Assets.Core.Dependencies.CoroutineThreading
{
    /// <summary>
    /// Runs queued work items on the main thread, each as a coroutine of a persistent helper
    /// object; an action is a work item of one step. The helper object is made on the first
    /// enqueue, so that one must come from the main thread.
    /// </summary>
    public static class CoroutinePool
    {
        private static readonly Queue<CoroutineAction> WorkItems = new Queue<CoroutineAction>();
        private static GameObject _helpObject;

        public static void EnqueueUserWorkItem(Action action)
        {
            EnqueueUserWorkItem(() => Run(action));
        }

        public static void EnqueueUserWorkItem(CoroutineAction action)
        {
            if (_helpObject == null)
            {
                _helpObject = PluginsHelper.CreateOrGetGameObject("CoroutinePoolHelper", true);
                PluginsHelper.AddComponentOrUseExists<Runner>(_helpObject);
            }

            lock (WorkItems)
                WorkItems.Enqueue(action);
        }

        private static IEnumerable Run(Action action)
        {
            action();
            yield break;
        }

        private class Runner : MonoBehaviour
        {
            private void Update()
            {
                while (true)
                {
                    CoroutineAction action;
                    lock (WorkItems)
                    {
                        if (WorkItems.Count == 0)
                            return;
                        action = WorkItems.Dequeue();
                    }
                    StartCoroutine(action().GetEnumerator());
                }
            }
        }
    }
}
