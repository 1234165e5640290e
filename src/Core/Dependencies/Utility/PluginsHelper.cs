using UnityEngine;

namespace Assets.Core.Dependencies.Utility
{
    /// <summary>
    /// Native plugins send their messages to a GameObject by name; these helpers find or make that
    /// object and its receiving component.
    /// </summary>
    public static class PluginsHelper
    {
        /// <summary>
        /// With dontDestroyOnLoad the object survives scene loads.
        /// </summary>
        public static GameObject CreateOrGetGameObject(string name, bool dontDestroyOnLoad = false)
        {
            var gameObject = GameObject.Find(name);
            if (gameObject == null)
                gameObject = new GameObject(name);

            if (dontDestroyOnLoad)
                Object.DontDestroyOnLoad(gameObject);
            return gameObject;
        }

        public static T AddComponentOrUseExists<T>(GameObject gameObject) where T : Component
        {
            var component = gameObject.GetComponent<T>();
            return component != null ? component : gameObject.AddComponent<T>();
        }
    }
}
