using System;
using System.Collections.Generic;
using System.Reflection;
using Assets.Core.Dependencies.Logging;
using Assets.Core.Model;
using Assets.Core.Model.Gameplay;

namespace Assets.Core.ViewModel.Common.Contextes
{
    /// <summary>
    /// Refreshes that contexts asked for, run together once a frame on the main thread under one
    /// read guard on the user. Asking twice before they run gives one refresh.
    /// </summary>
    public class RefreshQueue
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly object _lock = new object();
        private HashSet<Action<UserReadGuard>> _refreshes = new HashSet<Action<UserReadGuard>>();

        public void Enqueue(Action<UserReadGuard> refresh)
        {
            if (refresh == null)
                throw new ArgumentNullException("refresh");

            lock (_lock)
            {
                _refreshes.Add(refresh);
            }
        }

        /// <summary>
        /// False only when another thread holds the user; the refreshes then wait for the next
        /// call. Without a user they are dropped.
        /// </summary>
        public bool TryRefresh()
        {
            lock (_lock)
            {
                if (_refreshes.Count == 0)
                    return true;

                if (!AppModel.IsActive)
                {
                    _refreshes.Clear();
                    return true;
                }
            }

            using (var user = AppModel.TryReadUser())
            {
                if (user == null)
                    return false;

                // Refreshes asked for while these run wait for the next call.
                HashSet<Action<UserReadGuard>> refreshes;
                lock (_lock)
                {
                    refreshes = _refreshes;
                    _refreshes = new HashSet<Action<UserReadGuard>>();
                }

                foreach (var refresh in refreshes)
                {
                    try
                    {
                        refresh(user);
                    }
                    catch (Exception ex)
                    {
                        Log.Error("TryRefresh", ex);
                    }
                }
            }

            return true;
        }
    }
}
