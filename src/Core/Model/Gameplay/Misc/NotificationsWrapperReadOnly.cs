/*
 * Holds a user's pending UI notifications in a first-in, first-out queue and reads notification
 * settings from the user's game data. The static NotificationCounter is shared by every instance.
 * Dequeue decrements it and Clear sets it to zero, and nothing in this class increments it.
 * Settings lookups fall back to Enabled whenever data or an entry is missing.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Assets.Core.Model.Common.Events;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Gameplay.Static.Data;
using Assets.Core.Model.Gameplay.Users;
using Assets.Core.Model.Gameplay.Users.Data;

namespace Assets.Core.Model.Gameplay.Misc
{
	public abstract class NotificationsWrapperReadOnly
	{
		protected static int NotificationCounter;

		protected Queue<Notification> Notifications;
		protected List<Notification> SideNotifications;
		public UserEvent NotificationAdded = new UserEvent("NotificationsWrapper.NotificationAdded");

		protected DateTime LastNormalizationTime;

		protected UserGameData GameData;
		protected UserWrapper User;

		protected NotificationsWrapperReadOnly(User user, UserWrapper wrapper)
		{
			Notifications = new Queue<Notification>();
			SideNotifications = new List<Notification>();

			GameData = user.GameData.MustBeUpdatable();
			User = wrapper;
		}

		public static int Count
		{
			get { return NotificationCounter; }
		}

		public NotificationState GetNotificationState(NotificationTypeId typeId)
		{
			// Stored values are int codes keyed by the int value of the type, cast back to
			// NotificationState.
			Dictionary<int, int> notificationSettings = GameData.UnityNotificationData != null ? GameData.UnityNotificationData.NotificationSettings : null;

			int value;
			if (notificationSettings != null &&  notificationSettings.TryGetValue((int)typeId, out value))
			{
				return (NotificationState) value;
			}
			return NotificationState.Enabled;
		}

		public Notification Dequeue()
		{
			if (Notifications.Count == 0)
				return null;

			// The empty check above leaves the counter unchanged when there is nothing to dequeue.
			Interlocked.Decrement(ref NotificationCounter);
			return Notifications.Dequeue();
		}

		public void Clear()
		{
			// Sets the shared counter to zero, not only this instance's share of it.
			Interlocked.Exchange(ref NotificationCounter, 0);
			Notifications.Clear();
		}

		public Notification Peek()
		{
			if (Notifications.Count == 0)
				return null;

			return Notifications.Peek();
		}

		/// <summary>
		/// Combines the states of the group's types. Disabled wins and stops the loop, otherwise
		/// any EnabledWithoutSound wins, otherwise the result is Enabled. For example, [Enabled,
		/// EnabledWithoutSound, Disabled] gives Disabled. The states are read through
		/// user.Notifications rather than this instance's GameData.
		/// </summary>
		public NotificationState GetStateForGroup(UserReadGuard user, NotificationSettingsGroup group)
		{
			NotificationSettingsGroupData notificationGroupData = StaticData.Current.GetNotificationGroupData(group);

			if (notificationGroupData == null || notificationGroupData.NotificationTypes == null)
			{
				return NotificationState.Enabled;
			}

			var result = NotificationState.Enabled;

			foreach (var typeId in notificationGroupData.NotificationTypes)
			{
				var groupState = user.Notifications.GetNotificationState((NotificationTypeId) typeId);

				if (groupState == NotificationState.EnabledWithoutSound)
				{
					result = NotificationState.EnabledWithoutSound;
				}
				else if (groupState == NotificationState.Disabled)
				{
					result = NotificationState.Disabled;
					break;
				}
			}
			
			return result;
		}

		public bool IsInternalDisabled()
		{
			UnityNotificationData unityNotificationData = GameData.UnityNotificationData;

			if (unityNotificationData != null && unityNotificationData.InternalNotificationSettings != null)
			{
				bool internalDisable;

				// Only the entry under key -1 is consulted. A missing entry or a false value means
				// not disabled.
				if (unityNotificationData.InternalNotificationSettings.TryGetValue(-1, out internalDisable))
				{
					if (internalDisable)
					{
						return true;
					}
				}
			}

			return false;
		}
	}
}
