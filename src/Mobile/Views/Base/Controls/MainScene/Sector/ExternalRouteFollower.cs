/*
 * A RouteFollower that finds its Target by name in a static table shared by every instance.
 * ExternalFollowerTarget fills that table. The lookup runs once in OnStart, so a target registered
 * after Start is never picked up, Target stays null, and Update does nothing.
 */
using Assets.Core.Views.Base.Common.Animations;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Mobile.Views.Base.Controls.MainScene.Sector
{
    [ExecuteInEditMode]
    public class ExternalRouteFollower : RouteFollower
    {
        public string TargetName;

        /// <summary>
        /// Static, so entries outlive any single follower and stay until removed by name.
        /// </summary>
        protected static readonly Dictionary<string, GameObject> Targets = new Dictionary<string, GameObject>();
        public static GameObject GetTarget(string name)
        {
            GameObject target;
            Targets.TryGetValue(name, out target);
            return target;
        }
        /// <summary>
        /// Returns false and keeps the existing entry when the name is already present.
        /// </summary>
        public static bool TryAddTarget(string name, GameObject go)
        {
            if (Targets.ContainsKey(name))
            {
                return false;
            }
            Targets[name] = go;
            return true;
        }
        public static bool TryRemoveTarget(string name)
        {
            if (!Targets.ContainsKey(name))
            {
                return false;
            }
            Targets.Remove(name);
            return true;
        }

        /// <summary>
        /// This override does not call the base, so Follower is not defaulted to this GameObject at
        /// Start.
        /// </summary>
        protected override void OnStart()
        {
            Target = GetTarget(TargetName);
        }
    }
}
