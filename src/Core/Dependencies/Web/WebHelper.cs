/*
 * Builds a WWW request and hands it to Loader, turning the outcome into callbacks. On success the
 * callback gets the raw bytes or the body parsed with FromJsonStr<T>; on failure it gets an
 * Exception carrying the WWW error text. The overloads with post data and headers build a POST
 * request.
 */
#region

using System;
using System.Collections.Generic;
using Json;
using UnityEngine;

#endregion

namespace Assets.Core.Dependencies.Web
{
    public class WebHelper
    {
        public static void OpenUrl(string url)
        {
            Application.OpenURL(url);
        }

        /// <summary>
        /// Neither callback is null-checked. Both run from the loader's coroutine on a later frame,
        /// never before this method returns.
        /// </summary>
        public static void SendRequest(string url, Action<byte[]> responceCallback, Action<Exception> errorCallback)
        {
            var request = new WWW(url);
            Loader.Load(request, www => { responceCallback(www.bytes); }, www => { errorCallback(new Exception(www.error)); });
        }

        /// <summary>
        /// The body text is parsed with FromJsonStr&lt;T&gt; before responceCallback runs.
        /// errorCallback only sees failures that WWW reports as errors.
        /// </summary>
        public static void SendRequest<T>(string url, Action<T> responceCallback, Action<Exception> errorCallback)
        {
            var request = new WWW(url);
            Loader.Load(request, www => { responceCallback(www.text.FromJsonStr<T>()); }, www => { errorCallback(new Exception(www.error)); });
        }

        /// <summary>
        /// Passing postData makes WWW send a POST with the given headers.
        /// </summary>
        public static void SendRequest(string url, byte[] postData, Dictionary<string, string> headers,
            Action<byte[]> responceCallback, Action<Exception> errorCallback)
        {
            var request = new WWW(url, postData, headers);
            Loader.Load(request, www => { responceCallback(www.bytes); }, www => { errorCallback(new Exception(www.error)); });
        }

        public static void SendRequest<T>(string url, byte[] postData, Dictionary<string, string> headers,
            Action<T> responceCallback, Action<Exception> errorCallback)
        {
            var request = new WWW(url, postData, headers);
            Loader.Load(request, www => { responceCallback(www.text.FromJsonStr<T>()); }, www => { errorCallback(new Exception(www.error)); });
        }
    }
}
