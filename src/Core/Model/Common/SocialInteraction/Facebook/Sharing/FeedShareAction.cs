/*
 * Share action that posts a link to the user's Facebook feed through FB.FeedShare. It stores the
 * link fields and an optional SDK callback at construction, and GetShareAction hands out FeedShare
 * to be run later. On completion the SDK result goes to the constructor callback first and then to
 * the Callback property, each invoked separately.
 */
using System;
using System.Collections.Generic;
using Assets.Core.Dependencies.Build;
using Facebook.Unity;
using UnityEngine;

namespace Assets.Core.Model.Common.SocialInteraction.Facebook.Sharing
{
    public class FeedShareAction : IShareAction
    {
        private readonly Uri _link;
        private readonly string _linkName;
        private readonly string _linkCaption;
        private readonly string _linkDescription;
        private readonly Uri _picture;
        private readonly string _mediaSource;
        private readonly FacebookDelegate<IShareResult> _callback;

        public FeedShareAction(
            Uri link = null,
            string linkName = null, 
            string linkCaption = null,
            string linkDescription = null,
            Uri picture = null, 
            string mediaSource = null,
            FacebookDelegate<IShareResult> callback = null)
        {
            _link = link;
            _linkName = linkName;
            _linkCaption = linkCaption;
            _linkDescription = linkDescription;
            _picture = picture;
            _mediaSource = mediaSource;
            _callback = callback;
        }

        public IEnumerable<string> RequiredPermissions
        {
            // Feed sharing asks for no extra permissions, so this yields an empty sequence.
            get { yield break; }
        }

        /// <summary>
        /// Gets or sets the callback.
        /// </summary>
        /// <value>
        /// The callback.
        /// </value>
        public Action Callback { get; set; }

        /// <summary>
        /// Gets the share action.
        /// </summary>
        /// <returns>
        /// The share action.
        /// </returns>
        public Action GetShareAction()
        {
            return FeedShare;
        }

        /// <summary>
        /// Shares to the feed.
        /// </summary>
        public void FeedShare()
        {
            // When the user is not logged in nothing is posted and neither callback runs.
            if (!FB.IsLoggedIn)
            {
                return;
            }

            var conbinedCallback = _callback;
            // Appending to a local copy keeps _callback unchanged across calls; if _callback is
            // null the combined delegate holds only the Callback wrapper. Callback is read when
            // the share completes, not here.
            conbinedCallback += result => Callback();
            var link = _link;

            FB.FeedShare(
                string.Empty,
                link,
                _linkName,
                _linkCaption,
                _linkDescription,
                _picture,
                _mediaSource,
                result => ExecuteDelegates(result, conbinedCallback.GetInvocationList()));
        }

        private void ExecuteDelegates(IShareResult result, params Delegate[] invocationList)
        {
            // Each delegate runs in its own try block, so one that throws does not stop the rest,
            // and its exception is discarded.
            foreach (var callback in invocationList)
            {
                try
                {
                    var shareResult = (FacebookDelegate<IShareResult>)callback;
                    shareResult(result);
                }
                catch (Exception)
                {
                }
            }
        }
    }
}
