/*
 * Create returns null for every T, and IsBuildingPlayer is always false.
 */
#region

using Assets.Core.Dependencies.Build;
using UnityEngine;

#endregion

namespace PrefabEvolution
{
    public static class Utils
    {
        public static T Create<T>() where T : class, new()
        {
            return null;
        }

        public static bool IsBuildingPlayer
        {
            get { return false; }
        }
    }
}
