/*
 * Wraps the Weibo plugin: initialization with build keys, login, logout, and link sharing that
 * logs in first when needed. Init and login state are read straight from the plugin, not cached.
 */
namespace Assets.Core.Model.Common.SocialInteraction
{
    using System;
    using Core.Dependencies.Build;
    using Dependencies.Logging;
    using Dependencies.Social.Weibo;

    #region Weibo

    public class WeiboManager
    {
        static readonly ILog Log = LogManager.GetLogger(typeof (WeiboManager));

        public bool Inited { get { return WeiboPlugin.Inited; } }
        public bool IsLoggedIn { get { return WeiboPlugin.LoggedIn; } }

        public void Init()
        {
            // CanUseWeibo returns false, so this returns before calling the plugin.
            if (Inited || !CanUseWeibo())
                return;

            WeiboPlugin.Init(BuildSettings.WeiboAppKey, BuildSettings.WeiboAppSecretKey);
            Log.InfoFormat("Weibo.IsInited={0}", Inited);
        }

        /// <summary>
        /// When already logged in, the callback runs at once with success and no error; otherwise
        /// the plugin receives the callback, which may be null.
        /// </summary>
        public void Login(Action<bool, string> callback = null)
        {
            if (!IsLoggedIn)
                WeiboPlugin.Login(callback);
            else if (callback != null)
                callback(true, null);
        }

        public void Logout()
        {
            WeiboPlugin.Logout();
        }

        public void ShareLink(string description, Action<bool, string> callback = null)
        {
            // Without init the call returns silently and the callback is never invoked.
            if (!Inited)
                return;

            // Catches exceptions thrown synchronously by the plugin calls below.
            try
            {
                if (IsLoggedIn)
                {
                    WeiboPlugin.ShareLink(description, callback);
                }
                else
                {
                    Login((success, error) =>
                    {
                        // The callback is passed on only after a successful login; on failure it
                        // is not called, and a null error is taken as a user cancel.
                        if (success)
                            WeiboPlugin.ShareLink(description, callback);
                        else if (error == null)
                            Log.Info("Weibo sharing. Cancelled by user");
                        else
                            Log.Error(error);
                    });
                }
            }

            catch (Exception ex)
            {
                Log.Error("Error at sharing link to weibo", ex);
            }
        }

        static bool CanUseWeibo()
        {
            return false;
        }
    }

    #endregion
}
