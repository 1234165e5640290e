using System;
using Assets.Core.Model;
using Assets.Core.Model.Common.Events;
using Assets.Core.Model.Gameplay;

namespace Assets.Core.ViewModel.Common.Contextes
{
	/// <summary>
	/// The model events a refreshable context follows. Each event marks the context dirty; the
	/// normalization tick asks for the lighter RefreshOnNormalized. Unsubscribe drops them all.
	/// </summary>
	public class ContextSubscriber
	{
		private readonly EventSubscriber _events = new EventSubscriber();
		private readonly EventSubscriber _normalized = new EventSubscriber();
		private readonly Action _onEvent;
		private readonly Action _onNormalized;
		private bool _normalizedEnabled;

		public ContextSubscriber(Action onEvent, Action onNormalized)
		{
			_onEvent = onEvent;
			_onNormalized = onNormalized;
		}

		#region Events

		public void Enable(UserEvent e)
		{
			_events.Subscribe(e, user => _onEvent());
		}

		public void Enable<T>(UserEvent<T> e)
		{
			_events.Subscribe(e, (user, arg) => _onEvent());
		}

		/// <summary>
		/// Follows the event only when it is raised for the given value.
		/// </summary>
		public void Enable<T>(UserEvent<T> e, T value)
		{
			_events.Subscribe(e, (user, arg) =>
			{
				if (Equals(arg, value))
					_onEvent();
			});
		}

		/// <summary>
		/// Follows the event only when its argument passes the filter.
		/// </summary>
		public void Enable<T>(UserEvent<T> e, Func<T, bool> filter)
		{
			_events.Subscribe(e, (user, arg) =>
			{
				if (filter(arg))
					_onEvent();
			});
		}

		public void Enable(EventNoExcept e)
		{
			_events.Subscribe(e, _onEvent);
		}

		public void Enable<T>(EventNoExcept<T> e)
		{
			_events.Subscribe(e, arg => _onEvent());
		}

		public void Enable<T>(EventNoExcept<T> e, Func<T, bool> filter)
		{
			_events.Subscribe(e, arg =>
			{
				if (filter(arg))
					_onEvent();
			});
		}

		#endregion

		#region Normalization

		public void EnableOnNormalized()
		{
			using (var user = AppModel.ReadUserOrUseCurrent())
			{
				EnableOnNormalized(user);
			}
		}

		/// <summary>
		/// Turns the per-tick refresh on; a second call while it is on does nothing.
		/// </summary>
		public void EnableOnNormalized(UserReadGuard user)
		{
			if (_normalizedEnabled)
				return;
			_normalizedEnabled = true;
			_normalized.Subscribe(user.Normalization.OnNormalized, u => _onNormalized());
		}

		public void DisableOnNormalized()
		{
			_normalizedEnabled = false;
			_normalized.Unsubscribe();
		}

		#endregion

		public void Unsubscribe()
		{
			_events.Unsubscribe();
			DisableOnNormalized();
		}
	}
}
