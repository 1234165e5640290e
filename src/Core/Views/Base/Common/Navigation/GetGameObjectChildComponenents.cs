/*
 * Extension methods that look through the direct children of a GameObject for a component of a
 * given type and return the first one found, or null if no child has it.
 */
using UnityEngine;

namespace Assets.Core.Views.Base.Common.Navigation
{
    public static class GetGameObjectChildComponenents
    {
        public static T GetChildComponent<T>(this GameObject gameObject) where T : Component
        {
            // The generic overload returns null for a null or destroyed object before searching.
            if (!gameObject)
                return null;

            return gameObject.GetChildComponent(typeof(T)) as T;
        }

        public static Component GetChildComponent(this GameObject gameObject, System.Type type)
        {
            // Only immediate children are visited, in transform order, so the object itself and
            // deeper descendants are never searched.
            foreach (Transform child in gameObject.transform)
            {
                var component = child.GetComponent(type);
                if (component != null)
                {
                    return component;
                }
            }

            return null;
        }
    }
}
