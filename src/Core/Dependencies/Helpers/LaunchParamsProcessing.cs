/*
 * Registers a receiver for launch parameters with the Android activity, and splits a URL-style
 * query string into name/value pairs.
 */
using System;
using System.Collections.Specialized;
using Assets.Core.Dependencies.Utility;

namespace Assets.Core.Dependencies.Helpers
{
    public static class LaunchParamsProcessing
    {
        private static readonly AndroidCallsHelper AndroidHelper = new AndroidCallsHelper("com.braredex.CustomBraredexActivity");

        public static void Init(string receiverObjectName, Action<string> receiverMethod)
        {
            // Only the method's name goes to the Android side, together with the receiver object's
            // name; the delegate itself is not passed.
            AndroidHelper.CallStaticMethod("SetLaunchParamsReceiver", receiverObjectName, receiverMethod.Method.Name);
        }

        public static NameValueCollection ParseQueryString(string s)
        {
            NameValueCollection nvc = new NameValueCollection();

            // Everything up to and including the first '?' is dropped, so both a full URL and a
            // bare query give the same pairs.
            if (s.Contains("?"))
            {
                s = s.Substring(s.IndexOf('?') + 1);
            }

            foreach (string vp in s.Split('&'))
            {
                // Splitting into at most two parts keeps '=' inside values: "a=b=c" gives key "a"
                // and value "b=c". A piece with no '=' gets an empty value. An empty input gives a
                // single entry with an empty key.
                string[] singlePair = vp.Split(new[] { '=' }, 2);
                nvc.Add(singlePair[0], singlePair.Length == 2 ? singlePair[1] : string.Empty);
            }

            return nvc;
        }
    }
}
