/*
 * Key-value storage that forwards every get, set, delete and save to static methods of a Java
 * helper class through AndroidCallsHelper. Each call opens and disposes a fresh Java class
 * reference. Init hands the helper the Android application context before use. Sets and deletes
 * are separate calls from Save.
 */
#region using

using Assets.Core.Dependencies.Utility;
using UnityEngine;

#endregion

namespace Assets.Core.Dependencies.Storages
{
    public static class CloudStorage
    {
        private static readonly AndroidCallsHelper AndroidHelper = new AndroidCallsHelper("com.braredex.cloud.CloudHelper");

        public static void Init()
        {
            // The application context is reached through UnityPlayer.currentActivity. The using
            // blocks release each Java reference once "Initialization" returns.
            using (var jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
            using (var jo = jc.GetStatic<AndroidJavaObject>("currentActivity"))
            using (var aJ = jo.Call<AndroidJavaObject>("getApplicationContext"))
                AndroidHelper.CallStaticMethod("Initialization", aJ);
        }

        public static bool IsExist(string key)
        {
            return AndroidHelper.CallStaticMethod<bool>("IsExist", key);
        }

        public static string GetString(string key)
        {
            return AndroidHelper.CallStaticMethod<string>("GetString", key);
        }

        public static float GetFloat(string key)
        {
            return AndroidHelper.CallStaticMethod<float>("GetFloat", key);
        }

        public static int GetInt(string key)
        {
            return AndroidHelper.CallStaticMethod<int>("GetInt", key);
        }

        public static void SetString(string key, string value)
        {
            AndroidHelper.CallStaticMethod("SetString", key, value);
        }

        public static void SetFloat(string key, float value)
        {
            AndroidHelper.CallStaticMethod("SetFloat", key, value);
        }

        public static void SetInt(string key, int value)
        {
            AndroidHelper.CallStaticMethod("SetInt", key, value);
        }

        public static void DeleteAll()
        {
            AndroidHelper.CallStaticMethod("DeleteAll");
        }

        public static void DeleteKey(string key)
        {
            AndroidHelper.CallStaticMethod("DeleteKey", key);
        }

        public static void Save()
        {
            AndroidHelper.CallStaticMethod("Save");
        }
    }
}
