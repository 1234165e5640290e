using UnityEngine;
using System.IO;

namespace Assets.Core.Dependencies.Config
{
    /// <summary>
    /// Base class for a config objects.
    /// </summary>
    public class ProjectConfigurationObject<T> : ScriptableObject where T : ProjectConfigurationObject<T>
    {
        public const string ConfigSubFolder = "Config/";

        public const string ConfigPath = "Resources/" + ConfigSubFolder;

        public const string EditorConfigPath = "ResourcesStatic/Editor/" + ConfigSubFolder;

        /// <summary>
        /// Each closed generic type, such as ProjectConfigurationObject&lt;BuildSettings&gt;, has
        /// its own copy of these statics. Every config class therefore caches its own instance and
        /// flags.
        /// </summary>
        private static T _instance;

        private static bool? _isRuntimeConfig;

        private static bool? _isEditorConfig;

        public static T Instance
        {
            // ?? tests the C# reference, not Unity's destroyed-object check, which is why
            // ResetInstance clears the field itself. A failed load stores null, so the next access
            // tries loading again.
            get { return _instance ?? (_instance = LoadInstanceSafe()); }
        }

        protected static string AssetName
        {
            get { return typeof (T).Name; }
        }

        public static bool IsRuntimeConfig
        {
            get { return _isRuntimeConfig ?? (_isRuntimeConfig = typeof(IProjectRuntimeConfig).IsAssignableFrom(typeof(T))).Value; }
        }

        public static bool IsEditorConfig
        {
            get { return _isEditorConfig ?? (_isEditorConfig = typeof(IProjectEditorConfig).IsAssignableFrom(typeof(T))).Value; }
        }

        protected static void ResetInstance()
        {
            // Unity's bool conversion is false for a destroyed object, so an instance that is
            // already destroyed is not destroyed a second time.
            if (_instance)
            {
                DestroyImmediate(_instance, allowDestroyingAssets: true);
            }
            _instance = null;
        }

        protected static T LoadInstanceSafe()
        {
            try
            {
                return LoadInstance();
            }
            catch (System.Exception e)
            {
                Debug.LogError("Failed to load isntance of " + AssetName + "\r\n" + e);
                return null;
            }
        }

        protected static T LoadInstance()
        {
            // The runtime check comes first, so a type implementing both interfaces loads as a
            // runtime config.
            if (IsRuntimeConfig)
            {
                // For BuildSettings this is "Config/BuildSettings". It is looked up under any
                // Resources folder and given without a file extension.
                var assetPath = ConfigSubFolder + AssetName;
                var instance = Resources.Load<T>(assetPath);

                if (!instance)
                {
                    // A missing asset yields an in-memory instance with default field values. It
                    // is not saved to disk.
                    instance = CreateInstance();

                    Debug.Log("Created Runtime Config instance at " + assetPath, instance);
                }

                return instance;
            }

            if (IsEditorConfig)
            {
                throw new System.InvalidOperationException("You cannot use Editor project configs in runtime! Type = " + AssetName);
            }

            throw new System.InvalidOperationException("Unsupported type for config: " + AssetName);
        }

        protected static T CreateInstance()
        {
            var instance = CreateInstance<T>();

            return instance;
        }

        private static string GetAssetFolderPath()
        {
            if (IsRuntimeConfig)
            {
                return Path.Combine(Application.dataPath, ConfigPath);
            }
            else if (IsEditorConfig)
            {
                return Path.Combine(Application.dataPath, EditorConfigPath);
            }
            else
            {
                throw new System.InvalidOperationException("Unsupported type for config: " + typeof(T).Name);
            }
        }

        private static string GetAssetFullPath()
        {
            if (IsRuntimeConfig)
            {
                return Path.Combine(Path.Combine("Assets", ConfigPath), AssetName + ".asset");
            }
            else if (IsEditorConfig)
            {
                return Path.Combine(Path.Combine("Assets", EditorConfigPath), AssetName + ".asset");
            }
            else
            {
                throw new System.InvalidOperationException("Unsupported type for config: " + AssetName);
            }
        }

        protected virtual void OnMarkingAsDirty() { }

        protected virtual void OnEnable() { }

        protected virtual void OnDisable() { }

        protected virtual void OnDestroy() { }

        public static void MarkAsDirty()
        { }
    }
}
