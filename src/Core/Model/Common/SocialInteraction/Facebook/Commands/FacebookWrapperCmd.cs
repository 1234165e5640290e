/*
 * Base for Facebook commands that must not run before the SDK is initialized. Execute routes
 * DeferredExecute through PerformAfterInit, which either calls it at once or queues it on
 * InitFacebookCmd until initialization.
 */
using System;
using Assets.Core.Model.Network.GameServer;
using Facebook.Unity;

namespace Assets.Core.Model.Common.SocialInteraction.Facebook.Commands
{
    public abstract class FacebookWrapperCmd<TOutput> : WrapperCmd<TOutput>
    {
        /// <summary>
        /// A null callback is ignored. When the SDK is already initialized, the callback runs
        /// synchronously inside Execute.
        /// </summary>
        protected static void PerformAfterInit(Action callback)
        {
            if (callback == null)
            {
                return;
            }
            if (FB.IsInitialized)
            {
                callback();
            }
            else
            {
                InitFacebookCmd.Subscribe(callback);
            }
        }

        protected FacebookWrapperCmd(string commandName)
            : base(commandName)
        {
        }

        public override void Execute()
        {
            PerformAfterInit(DeferredExecute);
        }

        protected abstract void DeferredExecute();
    }
}
