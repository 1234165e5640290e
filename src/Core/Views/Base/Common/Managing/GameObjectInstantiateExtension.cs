/*
 * Extension helpers for creating prefab instances, parenting them, propagating layers and fetching
 * components without allocating a new list each time. InstantiateWithInit and AddChildWithInit go
 * through AddChild, which instantiates the prefab and hands it to AddChildInstance for parenting,
 * layer and transform reset. They then run an optional callback before
 * InstantiateInitController.InitAndClear. SetLayer walks the hierarchy recursively and honours
 * SetLayerIgnoreModifier components, and GetComponentCached borrows lists from ListPool and
 * returns them before returning its result.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Assets.Core.Dependencies.Utility;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Assets.Core.Views.Base.Common.Managing
{
    public static class GameObjectInstantiateExtension
    {
        /// <summary>
        /// Shared by all SetLayer calls to avoid allocating. Each call reads it before recursing,
        /// so the Clear in nested calls does not affect the caller.
        /// </summary>
        private static readonly List<SetLayerIgnoreModifier> IgnoreModifiersCache = new List<SetLayerIgnoreModifier>();

        public static GameObject InstantiateWithInit(this GameObject prefab, Action<GameObject> preInitCallback = null)
        {
            // With a null parent the instance stays at the scene root, with its local transform
            // reset.
            return AddChildWithInit(null, prefab, preInitCallback);
        }

        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", Justification = "Exception")]
        public static GameObject AddChild(this GameObject parent, GameObject prefab, bool resetChild = true, bool setParentLayer = true)
        {
            if (!prefab)
            {
                throw new ArgumentNullException("prefab");
            }

            var instance = Object.Instantiate(prefab);
            if (!instance)
            {
                throw new NullReferenceException("AddChildWithInit: Can't Instantiate!");
            }

            AddChildInstance(parent, instance, resetChild, setParentLayer);
            return instance;
        }

        public static void AddChildInstance(this GameObject parent, GameObject instance, bool resetChild = true, bool setParentLayer = true)
        {
            if (parent)
            {
                // SetParent keeps the world pose here, so without resetChild the instance keeps
                // the prefab's world position rather than sitting at the parent's origin.
                instance.transform.SetParent(parent.transform);
                // The layer is copied only when a parent exists.
                if (setParentLayer)
                {
                    instance.SetLayer(parent.layer);
                }

            }
            if (resetChild)
            {
                var instanceTransform = instance.transform;
                instanceTransform.localPosition = Vector3.zero;
                instanceTransform.localRotation = Quaternion.identity;
                instanceTransform.localScale = Vector3.one;
            }
        }

        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", Justification = "Exception")]
        public static GameObject AddChildWithInit(this GameObject parent, GameObject prefab, Action<GameObject> preInitCallback = null, bool resetChild = true)
        {
            if (!prefab)
            {
                throw new ArgumentNullException("prefab");
            }

            // setParentLayer is left at its default, so the instance takes the parent's layer
            // whenever a parent is given.
            var result = parent.AddChild(prefab, resetChild);

            if (preInitCallback != null)
            {
                preInitCallback(result);
            }

            // The callback runs before InitAndClear, so it can configure the instance before the
            // controller processes components registered during instantiation, such as
            // InstantiateInitBehaviour, which registers in OnEnable.
            InstantiateInitController.InitAndClear();

            return result;
        }

        /// <summary>
        /// Sets the GameObject that the MonoBehaviuor is attached to, and all of its children to specified layer
        /// </summary>
        public static void SetLayer(this GameObject thisObj, int layer)
        {
            IgnoreModifiersCache.Clear();
            thisObj.GetComponents(IgnoreModifiersCache);
            // An object carrying a SetLayerIgnoreModifier keeps its own layer. If the first such
            // modifier is Recursively, its children are skipped as well; otherwise they are still
            // visited. Example: with layer 5 applied to a parent whose child has a non-recursive
            // modifier, the child keeps its layer but the child's children become 5.
            if (IgnoreModifiersCache.Count == 0)
            {
                thisObj.layer = layer;
            }

            if (IgnoreModifiersCache.Count > 0 && IgnoreModifiersCache[0].Recursively)
                return;

            // Iterating a Transform enumerates its direct children.
            var children = GetComponentCached<Transform>(thisObj);
            foreach (Transform child in children)
            {
                SetLayer(child.gameObject, layer);
            }
        }

        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", Justification = "Exception")]
        public static T GetOrAddComponent<T>(this GameObject go) where T : Component
        {
            if (!go)
            {
                return null;
            }
            
            // Uses the pooled lookup, so a missing component is added and an existing one is
            // reused.
            var result = GetComponentCached<T>(go);
            if (result == null)
            {
                result = go.AddComponent<T>();
            }
            return result;
        }

        public static T GetComponentCached<T>(this GameObject go) where T : Component
        {
            if (!go)
            {
                return null;
            }
            
            var components = ListPool<T>.Get();
            go.GetComponents(components);
            
            var result = components.Count <= 0 ? null : components[0];
            ListPool<T>.Release(components);
            return result;
        }

        /// <summary>
        /// T is unconstrained, so this overload can look up interfaces; a null component or a
        /// missing match gives default(T).
        /// </summary>
        public static T GetComponentCached<T>(this Component component)
        {
            if (!component)
            {
                return default(T);
            }

            var components = ListPool<T>.Get();
            component.GetComponents(components);
            
            var result = components.Count > 0 ? components[0] : default(T);
            ListPool<T>.Release(components);
            return result;
        }
    }
}
