/*
 * Builds a deferred Open Graph publish for the Facebook SDK. GetShareAction captures the API path
 * and a form that links the object URL and marks the share as explicit, then returns an Action
 * that posts them through FB.API. When the response arrives, the optional constructor callback
 * runs first and a wrapper around the Callback property runs second, each in its own try/catch.
 */
using Facebook.Unity;
using UnityEngine;
using System;
using System.Collections.Generic;

namespace Assets.Core.Model.Common.SocialInteraction.Facebook.Sharing
{
    public class OGShareAction : IShareAction
    {
        private readonly string _project;
        private readonly string _actionType;
        private readonly string _objectType;
        private readonly int _id;
        private readonly string[] _requiredPermissions = new string[] { "publish_actions" };

        private readonly FacebookDelegate<IGraphResult> _callback;

        public OGShareAction(string project, string actionType, string objectType, int id, FacebookDelegate<IGraphResult> callback = null)
        {
            _project = project;
            _actionType = actionType;
            _objectType = objectType;
            _id = id;
            _callback = callback;
        }

        public IEnumerable<string> RequiredPermissions { get { return _requiredPermissions; } }

        public Action Callback { get; set; }
        public Action GetShareAction()
        {
            var apiQuery = string.Format("me/{0}:{1}", _project, _actionType);
            var path = string.Format("https://og.game.example/og/{0}/{1}/{2}", _project, _objectType, _id);
            var form = new WWWForm();
            form.AddField(_objectType, path);
            form.AddField("fb:explicit_share", "true");

            var conbinedCallback = _callback;
            // If _callback is null, Delegate.Combine returns just the new delegate, so the
            // invocation list has one or two entries. The lambda reads Callback only when the
            // response arrives, so the property may still be set after this call.
            conbinedCallback = (FacebookDelegate<IGraphResult>)Delegate.Combine(conbinedCallback, new FacebookDelegate<IGraphResult>(result => Callback()));
            
            return () => 
            {
                FB.API(apiQuery, HttpMethod.POST, result => 
                    ExecuteDelegates(result, conbinedCallback.GetInvocationList()), 
                    form);
            };
        }

        /// <summary>
        /// Casts each entry back to FacebookDelegate and calls it with the same result. An
        /// exception from one handler is swallowed and the loop goes on; for example, a null
        /// Callback throws inside the last entry without stopping the first.
        /// </summary>
        private void ExecuteDelegates(IGraphResult result, params Delegate[] invocationList)
        {
            foreach (var handler in invocationList)
            {
                try
                {
                    var callback = (FacebookDelegate<IGraphResult>)handler;
                    callback(result);
                }
                catch (Exception)
                {
                }
            }
        }
    }
}
