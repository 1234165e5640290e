using System;
using Assets.Core.Dependencies.Logging;
using Json;
using System.Text;
using UnityEngine;
using System.Reflection;

namespace Assets.Core.Model.Common.Settings
{
    public static class SettingsExtensions
    {
        #region Helpers

        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #endregion
        
        /// <summary> Returns  Json object with specified key. </summary>
        /// <param name="settings"></param>
        /// <param name="key"> Json object key (name). </param>
        /// <param name="deleteIfBroken">Clear this key data if string is broken or not exists</param>
        /// <returns> Json object. </returns>
        public static T Get<T>(this ISettings settings, string key, bool deleteIfBroken) where T:class
        {
            // Must run on the main thread. A null key throws before storage is touched.
            AppModel.MainThread.CheckCurrent();
            if (key == null)
            {
                throw new ArgumentNullException("key");
            }

            T value = null;

            try
            {
                // An absent or empty string returns null with no log and leaves storage unchanged.
                // Only a throw while reading or parsing deletes the key.
                string jsonStr = settings.GetString(key);
                if (!string.IsNullOrEmpty(jsonStr))
                {
                    value = jsonStr.FromJsonStr<T>(false);
                }
            }
            catch (Exception e)
            {
                if (!deleteIfBroken)
                {
                    Log.Error(string.Format("Failed to load local saved user data!\nKey: '{0}'", key), e);
                }
                else
                {
                    // Deleting and saving at once means the next read finds nothing instead of
                    // failing again.
                    Log.Error(string.Format("Failed to load local saved user data! Saved data will be reseted!\nKey: '{0}'", key), e);
                    settings.DeleteKey(key);
                    settings.Save();
                }
            }

            return value;
        }

        /// <summary>  Save local json data with specified key. Json data replace old if it exists. </summary>
        /// <param name="settings"></param>
        /// <param name="key"> Json object key (name). </param>
        /// <param name="data"> Json data. </param>
        public static void Set<T>(this ISettings settings, string key, T data) where T:class
        {            
            // Same main-thread rule as Get. Null data is rejected rather than stored as an empty
            // entry.
            AppModel.MainThread.CheckCurrent();

            if (key == null)
            {
                throw new ArgumentNullException("key");
            }
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }
            
            settings.SetString(key, data.ToJsonStr(false));            
            // Saves on every write, so the data is on disk as soon as Set returns.
            settings.Save();
        }
    }
}
