using System;
using System.Collections.Generic;
using System.Reflection;
using Assets.Core.Dependencies.Logging;
using Assets.Core.Model;

namespace Assets.Core.ViewModel.Common.Contextes
{
	/// <summary>
	/// Refreshable contexts that wait for a refresh. The main loop calls TryRefresh after the event
	/// queues, and every waiting context is refreshed there under one read guard on the user.
	/// </summary>
	public class RefreshQueue
	{
		private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		private readonly object _lock = new object();
		private List<RefreshableContext> _contexts = new List<RefreshableContext>();
		private List<RefreshableContext> _dispatching = new List<RefreshableContext>();

		/// <summary>
		/// Adds the context once; adding it again before it is refreshed only merges the masks.
		/// </summary>
		internal void Enqueue(RefreshableContext context, RefreshableMask mask)
		{
			lock (_lock)
			{
				if (context.PendingMask == 0)
					_contexts.Add(context);
				context.PendingMask |= mask;
			}
		}

		/// <summary>
		/// Returns false only when contexts wait and the user cannot be read; they stay queued for
		/// the next call. Contexts queued during the pass wait for the next call.
		/// </summary>
		public bool TryRefresh()
		{
			lock (_lock)
			{
				if (_contexts.Count == 0)
					return true;
			}

			using (var user = AppModel.TryReadUser())
			{
				if (user == null)
					return false;

				lock (_lock)
				{
					var contexts = _contexts;
					_contexts = _dispatching;
					_dispatching = contexts;
				}

				foreach (var context in _dispatching)
				{
					RefreshableMask mask;
					lock (_lock)
					{
						mask = context.PendingMask;
						context.PendingMask = 0;
					}

					try
					{
						context.RefreshNow(user, mask);
					}
					catch (Exception ex)
					{
						Log.Error("TryRefresh: " + context.GetType().Name, ex);
					}
				}
				_dispatching.Clear();
			}

			return true;
		}
	}
}
