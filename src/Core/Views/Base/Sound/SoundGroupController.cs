/*
 * Drives a named mixer parameter from how many group members are currently enabled. Each
 * controller adds itself to a static name-keyed map whenever Execute runs with a sound controller
 * present. The static Increment and Decrement look the controller up, adjust its count, and re-run
 * Execute to tween toward the new volume.
 */
using System.Collections.Generic;
using Assets.Core.Dependencies.Logging;
using Assets.Core.Views.Base.Common.Misc.PropertyAttributes;
using UnityEngine;

namespace Assets.Core.Views.Base.Sound
{
    public class SoundGroupController : MonoBehaviour
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof (SoundGroupController));

        /// <summary>
        /// Filled only by Execute, so lookups made before a controller's Start, or while
        /// AppView.SoundController is null, find nothing and the count change is dropped.
        /// </summary>
        public static readonly Dictionary<string, SoundGroupController> Controllers =
            new Dictionary<string, SoundGroupController>();

        [ObservableProperty(EditedCallbackName = "Execute")]
        public string GroupName;

        [ObservableProperty(EditedCallbackName = "Execute")]
        public AnimationCurve Curve;

        protected int SoundsCount;

        public static void Increment(string name)
        {
            SoundGroupController controller;
            if (!Controllers.TryGetValue(name, out controller))
            {
                Log.Error("SoundGroupController wasn't found. Maybe it's not initialized yet");

                return;
            }

            // Catches entries whose Unity object has been destroyed, since a UnityEngine.Object
            // compares equal to null after destruction.
            if (controller == null)
            {
                return;
            }

            controller.SoundsCount++;
            controller.Execute();
        }

        public static void Decrement(string name)
        {
            SoundGroupController controller;
            if (!Controllers.TryGetValue(name, out controller))
            {
                Log.Error("SoundGroupController wasn't found. Maybe it's not initialized yet");

                return;
            }

            if (controller == null)
            {
                return;
            }

            controller.SoundsCount--;
            controller.Execute();
        }

        protected void Start()
        {
            Execute();
        }

        public void Execute()
        {
            if (AppView.SoundController == null)
            {
                return;
            }

            Controllers[GroupName] = this;
            // With no active members the volume is 1; otherwise the curve is sampled at the count,
            // so three members give Curve.Evaluate(3).
            float volume = SoundsCount != 0 ? Curve.Evaluate(SoundsCount) : 1f;
            AppView.SoundController.TweenParam(GroupName, volume, 0.5f);
        }
    }
}
