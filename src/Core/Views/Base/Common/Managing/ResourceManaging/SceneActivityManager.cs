using System.Collections.Generic;
using Assets.Core.Views.Base.Common.Misc;

namespace Assets.Core.Views.Base.Common.Managing.ResourceManaging
{
    /// <summary>
    /// Keeps the behaviours of the loaded scenes that want to hear before they are switched off,
    /// and tells them when the application is shut down.
    /// </summary>
    public class SceneActivityManager
    {
        private readonly List<IActivatingPreEvent> _subscribers = new List<IActivatingPreEvent>();

        public void Register(IActivatingPreEvent subscriber)
        {
            if (!_subscribers.Contains(subscriber))
            {
                _subscribers.Add(subscriber);
            }
        }

        public void Unregister(IActivatingPreEvent subscriber)
        {
            _subscribers.Remove(subscriber);
        }

        /// <summary>
        /// Sends OnPreDisable to every registered behaviour and forgets them.
        /// </summary>
        public void Uninitialize()
        {
            var subscribers = _subscribers.ToArray();
            _subscribers.Clear();
            foreach (var subscriber in subscribers)
            {
                subscriber.OnPreDisable();
            }
        }
    }
}
