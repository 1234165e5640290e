using Assets.Core.Model.Gameplay;

namespace Assets.Core.ViewModel.Common.Contextes
{
	/// <summary>
	/// Context that reads the user. Enabling queues it in AppViewModel.RefreshQueue; there it runs
	/// Initialize, Subscribe and Refresh under a read guard. Afterwards every event given to
	/// Subscriber and every MarkAsDirty queues one more Refresh, and the normalization tick, once
	/// Subscriber.EnableOnNormalized is called, queues RefreshOnNormalized.
	/// </summary>
	public class RefreshableContext : SimpleContext
	{
		protected readonly ContextSubscriber Subscriber;

		private bool _subscribed;

		public RefreshableContext()
		{
			Subscriber = new ContextSubscriber(OnSubscribedEvent, OnNormalizedEvent);
		}

		/// <summary>
		/// Reasons for the refresh this context waits for; 0 when it waits for none. Guarded by the
		/// queue.
		/// </summary>
		internal RefreshableMask PendingMask { get; set; }

		#region Overridables

		/// <summary>
		/// Runs first after each enabling.
		/// </summary>
		protected virtual void Initialize(UserReadGuard user)
		{
		}

		/// <summary>
		/// Runs after Initialize and after MarkAsDirtyAndResubscribe; subscriptions go to Subscriber.
		/// </summary>
		protected virtual void Subscribe(UserReadGuard user)
		{
		}

		protected virtual void Refresh(UserReadGuard user)
		{
		}

		protected virtual void RefreshOnNormalized(UserReadGuard user)
		{
			Refresh(user);
		}

		#endregion

		#region Enable / Disable

		protected override void EnableImpl()
		{
			if (Enabled)
				return;

			base.EnableImpl();
			Request(RefreshableMask.FirstRefresh);
		}

		protected override void DisableImpl()
		{
			if (!Enabled)
				return;

			Subscriber.Unsubscribe();
			_subscribed = false;
			base.DisableImpl();
		}

		#endregion

		#region Marking

		/// <summary>
		/// Queues a Refresh. Can be called from any thread.
		/// </summary>
		public void MarkAsDirty()
		{
			Request(RefreshableMask.MarkAsDirty);
		}

		/// <summary>
		/// Drops the subscriptions and queues Subscribe and Refresh.
		/// </summary>
		public void MarkAsDirtyAndResubscribe()
		{
			Subscriber.Unsubscribe();
			_subscribed = false;
			Request(RefreshableMask.MarkAsDirty);
		}

		private void OnSubscribedEvent()
		{
			Request(RefreshableMask.EventDefault);
		}

		private void OnNormalizedEvent()
		{
			Request(RefreshableMask.EventOnNormalized);
		}

		private void Request(RefreshableMask mask)
		{
			// A disabled context waits for nothing; enabling it queues the first refresh anyway.
			if (Enabled)
				AppViewModel.RefreshQueue.Enqueue(this, mask);
		}

		#endregion

		/// <summary>
		/// Called by the queue. A normalization tick alone gives RefreshOnNormalized; any other
		/// reason gives a full Refresh, which stands for the tick too.
		/// </summary>
		internal void RefreshNow(UserReadGuard user, RefreshableMask mask)
		{
			if (!Enabled)
				return;

			if ((mask & RefreshableMask.FirstRefresh) != 0)
				Initialize(user);

			if (!_subscribed)
			{
				_subscribed = true;
				Subscribe(user);
			}

			if ((mask & ~RefreshableMask.EventOnNormalized) != 0)
				Refresh(user);
			else
				RefreshOnNormalized(user);
		}
	}
}
