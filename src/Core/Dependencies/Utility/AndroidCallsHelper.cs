/*
 * Wraps Unity's JNI bridge. Instance methods call static methods on a Java class named at
 * construction. Static methods call methods on UnityPlayer.currentActivity. Each call creates and
 * disposes its Java references, so nothing is cached between calls.
 */
using System;
using UnityEngine;

namespace Assets.Core.Dependencies.Utility
{
    public class AndroidCallsHelper
    {
        /// <summary>
        /// TargetClassName has a private setter and only the other constructor sets it, so every
        /// instance call on an object built here throws.
        /// </summary>
        public AndroidCallsHelper(){ }

        public AndroidCallsHelper(string helperClassName)
        {
            TargetClassName = helperClassName;
        }

        public string TargetClassName { get; private set; }

        public void CallStaticMethod(string methodName, params object[] args)
        {
            if (string.IsNullOrEmpty(TargetClassName))
                throw new Exception("You must set TargetClassName before call this method");

            using (var helper = new AndroidJavaClass(TargetClassName))
                helper.CallStatic(methodName, args);
        }

        public T CallStaticMethod<T>(string methodName, params object[] args)
        {
            if (string.IsNullOrEmpty(TargetClassName))
                throw new Exception("You must set TargetClassName before call this method");

            using (var helper = new AndroidJavaClass(TargetClassName))
                return helper.CallStatic<T>(methodName, args);
        }

        /// <summary>
        /// Looks up the current activity on every call, so the activity that is current at that
        /// moment receives the call.
        /// </summary>
        public static void CallMethodFromActivity(string methodName, params object[] args)
        {
            using (var jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
            using (var jo = jc.GetStatic<AndroidJavaObject>("currentActivity"))
                jo.Call(methodName, args);
        }

        public static T CallMethodFromActivity<T>(string methodName, params object[] args)
        {
            using (var jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
            using (var jo = jc.GetStatic<AndroidJavaObject>("currentActivity"))
                return jo.Call<T>(methodName, args);
        }
    }
}
