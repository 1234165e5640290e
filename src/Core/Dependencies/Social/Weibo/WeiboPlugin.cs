/*
 * Weibo entry points with empty bodies: Init, Login, Logout and ShareLink do nothing, callbacks
 * are never invoked, and the Inited and LoggedIn flags are not changed here.
 */
using System;
using UnityEngine;

namespace Assets.Core.Dependencies.Social.Weibo
{
    public class WeiboPlugin : MonoBehaviour
    {
        public static bool Inited = false;
        public static bool LoggedIn = false;

        public static void Init(string appkey, string secretKey)
        {
        }

        public static void Login(Action<bool, string> callback = null)
        {
        }

        public static void Logout()
        {
        }

        public static void ShareLink(string text, Action<bool, string> callback = null)
        {
        }
    }
}
