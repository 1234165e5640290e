/*
 * Keeps the device's local notifications in step with game timers. Each Schedule… or Cancel…
 * method builds a 32-bit notification id from a game id, keeping its low 19 bits and OR-ing in a
 * flag bit for its kind, then hands the work to the main thread. There, Schedule looks in the
 * planned list for the same id and for same-type notifications inside a pause window. It then
 * applies the user's per-type notification state, cancels and re-posts the platform notification,
 * and records it. The planned list is saved as JSON in local settings after every change, and
 * Initialize must run first to load it and build the per-type index.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Json;
using Assets.Core.Dependencies.Notifications;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Common.Settings;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Misc;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Gameplay.Units;

namespace Assets.Core.Model.Common.Notifications
{
	public class LocalNotificationsManager
	{
		/// <summary>
		/// Local settings key under which the whole planned list is stored as JSON, for every user
		/// in it, not only the current one.
		/// </summary>
		private const string SettingName = "LocalNotificationsManager_PlannedNotifications";

		/// <summary>
		/// Only effect types present here get an expiry notification;
		/// ScheduleEffectExpiringNotification ignores any other type, and the value is the
		/// localization key used for the message.
		/// </summary>
		private readonly Dictionary<int, String> _notificationKeysToEffectId = new Dictionary<int, string>
			{ { 3, "notification-troopsAutoHideExpired" } };

		/// <summary>
		/// Bits 30 and 29 together (BuildingFlag | DailyFlag), so building-available ids stay apart
		/// from ids built with either single flag.
		/// </summary>
		private const int BuildingAvailableFlag = 0x60000000;

		/// <summary>
		/// Bits 30 and 28 together (BuildingFlag | ResearchFlag), in the way of BuildingAvailableFlag:
		/// external buildings number their ids apart from the sector's buildings.
		/// </summary>
		private const int ExternalBuildingFlag = 0x50000000;

		/// <summary>
		/// The low 19 bits (0x7FFFF, 524287) carry the game id, and every flag lies above them. Ids
		/// are cut to these bits, so 524293 &amp; IdMask is 5 and gives the same notification id as
		/// 5 under the same flag.
		/// </summary>
		private const int IdMask = (1 << 19) - 1;

		/// <summary>
		/// Registry of the flags handed out by Set. It is declared before the flag fields because
		/// static initializers run in textual order; placed after them, Set would meet a null set.
		/// </summary>
		private static readonly HashSet<int> Flags = new HashSet<int>();

		/// <summary>
		/// Checks the flag scheme at type initialization. A flag must have no bits inside IdMask,
		/// so masking an id can never alter it, and must not repeat an earlier flag; either failure
		/// throws during type initialization.
		/// </summary>
		private static int Set(int flag)
		{
			if ((~IdMask & flag) != flag)
				throw new Exception("Mask changed flag");
			if (!Flags.Add(flag))
				throw new Exception("Flag already added");
			return flag;
		}

		/// <summary>
		/// One bit per notification kind, from bit 30 down to bit 19, the lowest bit Set accepts. A
		/// scheduled id is (gameId &amp; IdMask) | flag, since &amp; binds tighter than |, so
		/// building 5 becomes 0x40000005.
		/// </summary>
		private static readonly int BuildingFlag = Set(1 << 30);
		private static readonly int DailyFlag = Set(1 << 29);
		private static readonly int ResearchFlag = Set(1 << 28);
		private static readonly int SkillFlag = Set(1 << 27);
		private static readonly int TroopsFlag = Set(1 << 26);
		private static readonly int CustomFlag = Set(1 << 25);
		private static readonly int UnitFlag = Set(1 << 24);
		private static readonly int ResourceBoostFlag = Set(1 << 23);
		private static readonly int ResourceConsumptionBoostFlag = Set(1 << 22);
		private static readonly int EffectFlag = Set(1 << 21);
		private static readonly int InventoryFlag = Set(1 << 20);
		private static readonly int AbilityFlag = Set(1 << 19);

		/// <summary>
		/// Fixed ids for notifications that exist at most once: scheduling one of these again
		/// reuses its id and replaces the earlier one.
		/// </summary>
		private static readonly int SecondDayNotification = CustomFlag | 1;
		private static readonly int ThirdDayNotification = CustomFlag | 2;
		private static readonly int SeventDayNotification = CustomFlag | 3;
		private static readonly int TwentyEighthDayNotification = CustomFlag | 4;

		private static readonly int NoviceProtection2DaysLeft = CustomFlag | 10;
		private static readonly int NoviceProtection1DaysLeft = CustomFlag | 11;
		private static readonly int NoviceProtection10HoursLeft = CustomFlag | 12;
		private static readonly int NoviceProtection5HoursLeft = CustomFlag | 13;
		private static readonly int NoviceProtection1HourLeft = CustomFlag | 14;
		private static readonly int ResourcesConversionFinished = CustomFlag | 20;
		private static readonly int RobberyAvailable = CustomFlag | 21;
		private static readonly int DailyQuestsRefresh = CustomFlag | 22;
		private static readonly int AggressivePackExpired = CustomFlag | 23;
		private static readonly int LoyaltyProgramExpired = CustomFlag | 24;
		private static readonly int AddedNewRaidLocations = CustomFlag | 25;
		private static readonly int ChestUpdated = CustomFlag | 26;
		private static readonly int GiftsAvailable = CustomFlag | 27;
		private static readonly int DragonExpired = CustomFlag | 28;

		// notification frequency related. typeId, minutes before and after new time 
		private static readonly Dictionary<int, int> NotificationPauses = new Dictionary<int, int>();

		/// <summary>
		/// Every persisted notification, including entries of users who were logged in before; this
		/// is what SaveNotifications writes.
		/// </summary>
		private List<LocalNotification> _plannedNotifications;
		/// <summary>
		/// Per-type index over the same LocalNotification objects. It holds only the current user's
		/// entries from load time plus anything added since, and an edit to an object through one
		/// view shows in the other.
		/// </summary>
		private Dictionary<int, List<LocalNotification>> _plannedNotificationsByType;

		/// <summary>
		/// Fills the pause windows, in minutes on each side of an existing notification of the same
		/// type; types missing here are never suppressed by being close to another.
		/// </summary>
		static LocalNotificationsManager()
		{
			NotificationPauses = new Dictionary<int, int>();
			NotificationPauses.Add((int)NotificationTypeId.AggressivePackExpired, 10);
			NotificationPauses.Add((int)NotificationTypeId.ResourceBoostExpired, 10);
			NotificationPauses.Add((int)NotificationTypeId.RobberyAvailable, 360);
			NotificationPauses.Add((int)NotificationTypeId.AvailableChestAward, 10);
			NotificationPauses.Add((int)NotificationTypeId.UserEffectExpired, 10);
		}

		/// <summary>
		/// Must run before any scheduling or cancelling, since those use both collections without
		/// null checks. Empty or missing settings give empty collections; otherwise entries already
		/// past by server time are dropped before indexing.
		/// </summary>
		public void Initialize()
		{
			var settings = AppModel.Settings.Local.GetString(SettingName);
			if (string.IsNullOrEmpty(settings))
			{
				_plannedNotifications = new List<LocalNotification>();
				_plannedNotificationsByType = new Dictionary<int, List<LocalNotification>>();
				return;
			}

			_plannedNotifications = JsonMain.FromJsonStr<List<LocalNotification>>(settings, false);
			//Remove old notifications
			_plannedNotifications.RemoveAll(n => n.Time < AppModel.ServerTime.UtcNow);

			// Each distinct type gets a bucket even when none of its entries belong to the current
			// user, so a bucket can be empty.
			_plannedNotificationsByType = new Dictionary<int, List<LocalNotification>>();
			var types = _plannedNotifications.Select(n => n.TypeId).Distinct();
			foreach (int typeId in types)
			{
				// Added only notifications relative to current user, other are relative to user that was logged in before
				List<LocalNotification> notifications = _plannedNotifications
					.Where(notification => notification.TypeId == typeId && notification.UserId == AppModel.UserId).ToList();
				_plannedNotificationsByType.Add(typeId, notifications);
			}
		}

		/// <summary>
		/// Runs on the main thread via DispatchOrEnqueue, so callers may be on any thread and the
		/// effect may come later. id is the composed notification id, and the message is localized
		/// from localizationKey with objects as format arguments.
		/// </summary>
		void Schedule(NotificationTypeId typeId, int id, DateTime finishTime, string localizationKey, params object[] objects)
		{
			AppModel.MainThread.DispatchOrEnqueue("LocalNotificationsManager.Schedule", () =>
					{
						var utcNow = DateTime.UtcNow;
						var title = Localizer.Instance.Localize("notification-local-title");
						var message = Localizer.Instance.Localize(localizationKey, objects);
						// schedule turns false when the pause window or a Disabled state blocks a
						// new notification. enabled goes to the platform and is true only for the
						// Enabled state, or when the app is not active.
						bool schedule = true;
						bool enabled = true;
						var notification = new LocalNotification(id, typeId, finishTime);
						int cluster = -1;
						LocalNotification oldNotification = null;

						// When the app is not active, all checks are skipped: the notification is
						// added with enabled true and its time is measured against the device
						// clock.
						if (AppModel.IsActive)
						{
							using (var guard = AppModel.ReadUserOrUseCurrent())
							{
								//Look for notification that will be changed
								List<LocalNotification> notifications;
								if (_plannedNotificationsByType.TryGetValue((int)typeId, out notifications))
								{
									//pause notification if it is very close to another notification
									int pauseMinutes;
									// Pause example for RobberyAvailable (360 minutes): an
									// existing one at 12:00 blocks any new time strictly between
									// 06:00 and 18:00, while exactly 18:00 passes.
									var getPause = NotificationPauses.TryGetValue((int)typeId, out pauseMinutes);
									// The loop stops early only once both a blocking entry and the
									// same-id entry are found; expired entries count for neither.
									foreach (var n in notifications)
									{
										//skip expired notifications
										if (n.Time < AppModel.ServerTime.UtcNow)
											continue;

										//pause new notification if it is close to existing notifications
										if (getPause && n.Time.AddMinutes(-pauseMinutes) < finishTime && n.Time.AddMinutes(pauseMinutes) > finishTime)
											schedule = false;

										//find old one to find what to change
										if (n.Id == id)
											oldNotification = n;

										//if all set, skip further search
										if (!schedule && oldNotification != null)
											break;
									}
								}

								// Disabled blocks only new ids: when an entry with this id exists,
								// it is still updated and re-posted below, with enabled false.
								var state = guard.Notifications.GetNotificationState(typeId);
								schedule &= state != NotificationState.Disabled;
								enabled = (state == NotificationState.Enabled);

								// While a user is active, the remaining seconds are counted from
								// server time, not the device clock.
								utcNow = AppModel.ServerTime.UtcNow;
							}
						}
						// Truncated to whole seconds: a finish 90.7 s ahead gives 90. Past times,
						// or less than a second away, give 0 or less, and nothing is posted or
						// stored.
						int secondsLeft = (int)(finishTime - utcNow).TotalSeconds;

						//Nothing to schedule
						if (secondsLeft <= 0)
							return;

						// do nothing because notification with such params already exists
						if (!schedule && oldNotification == null)
							return;

						// A known id has its stored time and user rewritten in place instead of
						// getting a second entry.
						if (oldNotification == null)
							AddNotification(notification);
						else
							ChangeNotification(notification, oldNotification);

						// cluster stays -1 unless the game server settings and their segment list
						// are present.
						if (AppModel.Settings.GameServer != null && AppModel.Settings.GameServer.Segments != null)
							cluster = AppModel.Settings.GameServer.Cluster.Id;

						//cancel old notification
						LocalNotifications.Cancel(id);

						//schedule new one
						LocalNotifications.Schedule(id, enabled, title, message, secondsLeft, (int)typeId, cluster);
					}
			);
		}

		/// <summary>
		/// Removes the stored entry and the platform notification on the main thread; the platform
		/// cancel runs even when no stored entry has this id.
		/// </summary>
		void Cancel(int id)
		{
			AppModel.MainThread.DispatchOrEnqueue("LocalNotificationsManager.Cancel", () =>
					{
						RemoveNotification(id);
						LocalNotifications.Cancel(id);
					}
			);
		}

		/// <summary>
		/// Appends to the full list and to the type bucket, creating the bucket on first use, then
		/// saves at once.
		/// </summary>
		void AddNotification(LocalNotification notification)
		{
			_plannedNotifications.Add(notification);
			List<LocalNotification> notifications;
			if (!_plannedNotificationsByType.TryGetValue(notification.TypeId, out notifications))
			{
				notifications = new List<LocalNotification>();

				_plannedNotificationsByType.Add(notification.TypeId, notifications);
			}

			notifications.Add(notification);

			SaveNotifications();
		}

		/// <summary>
		/// Mutates the stored object, which both collections share, so no list needs updating; its
		/// user id is reassigned to the current user.
		/// </summary>
		void ChangeNotification(LocalNotification notification, LocalNotification oldNotification)
		{
			oldNotification.UserId = AppModel.UserId;
			oldNotification.Time = notification.Time;

			SaveNotifications();
		}

		/// <summary>
		/// Removes only the first match from the full list but every match from the type bucket; an
		/// unknown id changes nothing and skips the save.
		/// </summary>
		void RemoveNotification(int id)
		{
			int index = _plannedNotifications.FindIndex(n => n.Id == id);
			if (index == -1)
				return;

			var notification = _plannedNotifications[index];
			_plannedNotifications.RemoveAt(index);

			List<LocalNotification> notifications;
			if (_plannedNotificationsByType.TryGetValue(notification.TypeId, out notifications))
				notifications.RemoveAll(n => n.Id == id);

			SaveNotifications();
		}

		/// <summary>
		/// Writes the complete list, then calls Save on local settings, after every add, change and
		/// remove.
		/// </summary>
		void SaveNotifications()
		{
			AppModel.Settings.Local.SetString(SettingName, JsonMain.ToJsonStr(_plannedNotifications, false));
			AppModel.Settings.Local.Save();
		}

		/// <summary>
		/// A trading payload takes precedence over a troops payload; a unit with neither, or not
		/// moving forward, schedules nothing.
		/// </summary>
		public void ScheduleUnit(Unit unit)
		{
			if (unit.TradingPayload != null && unit.StateMovingForward != null)
				ScheduleCaravansCameToRecipient(unit.UnitId, unit.StateMovingForward.ArrivalTime);
			else if (unit.TroopsPayload != null && unit.StateMovingForward != null)
				ScheduleUnitArrival(unit.UnitId, unit.StateMovingForward.ArrivalTime);
		}

		void ScheduleUnitArrival(long unitId, DateTime finishTime)
		{
			// The long unit id is cast to int before masking, so only its low 19 bits survive.
			Schedule(NotificationTypeId.UnitArrived, (int)unitId & IdMask | UnitFlag, finishTime, "noification-unit-arrival");
		}

		void ScheduleCaravansCameToRecipient(long unitId, DateTime finishTime)
		{
			Schedule(NotificationTypeId.CaravansCameToRecipient, (int)unitId & IdMask | UnitFlag, finishTime, "notification-caravan-arrival");
		}

		public void ScheduleGifts(DateTime finishTime)
		{
			// Controlled by a feature switch; when it is off, nothing is scheduled and any planned
			// gifts notification is left as it is.
			if (AppModel.Settings.Features.GiftsLocalNotificationEnabled)
				Schedule(NotificationTypeId.GiftsAvailable, GiftsAvailable, finishTime, "notification-gifts-available");
		}

		public void ScheduleResourceBoostExpiration(int boostType, DateTime finishTime)
		{
			Schedule(NotificationTypeId.ResourceBoostExpired, boostType & IdMask | ResourceBoostFlag,
				finishTime, "noification-resourceBoost-expired");
		}

		public void ScheduleResourceConsumptionBoostExpiration(int consumptionBoostType, DateTime finishTime)
		{
			Schedule(NotificationTypeId.ResourceConsumptionBoostExpired, consumptionBoostType & IdMask | ResourceConsumptionBoostFlag,
				finishTime, "noification-resourceConsumptionBoost-expired");
		}

		public void ScheduleBuilding(int buildingId, DateTime finishTime)
		{
			Schedule(NotificationTypeId.BuildingFinished, buildingId & IdMask | BuildingFlag, finishTime, "notification-local-buildingFinished");
		}

		public void ScheduleResearch(int typeId, DateTime finishTime)
		{
			Schedule(NotificationTypeId.ResearchFinished, typeId & IdMask | ResearchFlag, finishTime, "notification-local-research");
		}

		public void ScheduleSkill(int typeId, DateTime finishTime)
		{
			Schedule(NotificationTypeId.SkillFinished, typeId & IdMask | SkillFlag, finishTime, "notification-local-skill");
		}

		public void ScheduleTroops(int orderId, DateTime finishTime)
		{
			Schedule(NotificationTypeId.TroopsFinished, orderId & IdMask | TroopsFlag, finishTime, "notification-local-troops");
		}

		public void ScheduleDailyQuest(int questId, DateTime finishTime)
		{
			Schedule(NotificationTypeId.DailyQuestFinished, questId & IdMask | DailyFlag, finishTime, "notification-local-dailyQuest");
		}

		public void ScheduleResourcesConversion(DateTime finishTime)
		{
			Schedule(NotificationTypeId.ResourcesConversionFinished, ResourcesConversionFinished, finishTime, "notification-ResourcesConversion");
		}

		public void ScheduleRobberyAvailable(DateTime finishTime)
		{
			Schedule(NotificationTypeId.RobberyAvailable, RobberyAvailable, finishTime, "notification-RobberyAvailable");
		}

		public void ScheduleDailyQuestsRefresh(DateTime finishTime)
		{
			Schedule(NotificationTypeId.DailyQuestsRefresh, DailyQuestsRefresh, finishTime, "notification-DailyQuestsRefresh");
		}

		public void ScheduleAggressivePackExpired(DateTime finishTime)
		{
			// Fires one hour before the pack's finish time, and its 10-minute pause window is
			// measured against that earlier time.
			Schedule(NotificationTypeId.AggressivePackExpired, AggressivePackExpired, finishTime.AddHours(-1), "notification-AggressivePackExpired");
		}

		public void ScheduleChest(DateTime finishTime)
		{
			Schedule(NotificationTypeId.AvailableChestAward, ChestUpdated, finishTime, "notification-chest-award");
		}

		public void ScheduleEffectExpiringNotification(int effectType, DateTime finishTime)
		{
			string notificationKey;
			if (!_notificationKeysToEffectId.TryGetValue(effectType, out notificationKey))
				return;

			Schedule(NotificationTypeId.UserEffectExpired, effectType & IdMask | EffectFlag, finishTime, notificationKey);
		}

		public void ScheduleInventoryItemUpgraded(int id, DateTime finishTime)
		{
			// Upgrade and powder share InventoryFlag, so one item id gives one notification id:
			// scheduling either replaces the other, and CancelInventory cancels whichever is
			// planned.
			Schedule(NotificationTypeId.InventoryItemUpgraded, id & IdMask | InventoryFlag, finishTime, "notification-local-inventoryUpgradeFinished");
		}

		public void ScheduleInventoryItemPowdered(int id, DateTime finishTime)
		{
			Schedule(NotificationTypeId.InventoryItemPowdered, id & IdMask | InventoryFlag, finishTime, "notification-local-inventoryPowderFinished");
		}

		public void ScheduleDragonExpired(DateTime finishTime)
		{
			Schedule(NotificationTypeId.DragonExpired, DragonExpired, finishTime, "notification-dragon-expired");
		}

		public void ScheduleAbility(int id, DateTime finishTime)
		{
			Schedule(NotificationTypeId.AbilityFinished, id & IdMask | AbilityFlag, finishTime, "notification-ability-finished");
		}

		public void ScheduleBuildingAvailable(int id, DateTime finishTIme)
		{
			// With the two-bit flag, building 5 becomes 0x60000005, apart from its
			// finished-building id 0x40000005.
			Schedule(NotificationTypeId.BuildingAvailable, id & IdMask | BuildingAvailableFlag, finishTIme, "notification-building-available");
		}

		/// <summary>
		/// Building, deploying and reviving an external building share its one id, so a new timer
		/// replaces the one before it.
		/// </summary>
		public void ScheduleExternalBuilding(int buildingId, DateTime finishTime)
		{
			Schedule(NotificationTypeId.BuildingFinished, buildingId & IdMask | ExternalBuildingFlag, finishTime, "notification-local-buildingFinished");
		}

		public void ScheduleExternalBuildingDeployed(int buildingId, DateTime finishTime)
		{
			ScheduleExternalBuilding(buildingId, finishTime);
		}

		public void ScheduleExternalBuildingRevived(int buildingId, DateTime finishTime)
		{
			ScheduleExternalBuilding(buildingId, finishTime);
		}

		public void CancelExternalBuilding(int buildingId)
		{
			Cancel(buildingId & IdMask | ExternalBuildingFlag);
		}

		public void CancelBuilding(int buildingId)
		{
			Cancel(buildingId & IdMask | BuildingFlag);
		}

		public void CancelDailyQuest(int questId)
		{
			Cancel(questId & IdMask | DailyFlag);
		}

		public void CancelResearch(int typeId)
		{
			Cancel(typeId & IdMask | ResearchFlag);
		}

		public void CancelSkill(int typeId)
		{
			Cancel(typeId & IdMask | SkillFlag);
		}

		public void CancelTroops(int orderId)
		{
			Cancel(orderId & IdMask | TroopsFlag);
		}

		public void CancelRobberyAvailable()
		{
			Cancel(RobberyAvailable);
		}

		public void CancelUnit(long unitId)
		{
			Cancel((int)unitId & IdMask | UnitFlag);
		}

		public void CancelInventory(int id)
		{
			Cancel(id & IdMask | InventoryFlag);
		}

		public void CancelDragonExpired()
		{
			Cancel(DragonExpired);
		}

		public void CancelAbility(int id)
		{
			Cancel(id & IdMask | AbilityFlag);
		}

		/// <summary>
		/// Plans the login-time notifications from the user's normalization time. Each goes through
		/// Schedule, so past times drop out and ids already planned are moved.
		/// </summary>
		public void ScheduleNotifications(UserReadGuard user)
		{
			var utcNow = user.Normalization.Time;

			// Four Virality entries with distinct fixed ids; Virality has no pause window, so none
			// of them suppresses another.
			Schedule(NotificationTypeId.Virality, SecondDayNotification, utcNow.AddDays(2), "notification-2-day");
			Schedule(NotificationTypeId.Virality, ThirdDayNotification, utcNow.AddDays(3), "notification-3-day");
			Schedule(NotificationTypeId.Virality, SeventDayNotification, utcNow.AddDays(7), "notification-7-day");
			Schedule(NotificationTypeId.Virality, TwentyEighthDayNotification, utcNow.AddDays(28), "notification-28-day");

			ScheduleNoviceProtection(user, NoviceProtection2DaysLeft, TimeSpan.FromDays(2), "notification-NoviceProtection2DaysLeft");
			ScheduleNoviceProtection(user, NoviceProtection1DaysLeft, TimeSpan.FromDays(1), "notification-NoviceProtection1DaysLeft");
			ScheduleNoviceProtection(user, NoviceProtection10HoursLeft, TimeSpan.FromHours(10), "notification-NoviceProtection10HoursLeft");
			ScheduleNoviceProtection(user, NoviceProtection5HoursLeft, TimeSpan.FromHours(5), "notification-NoviceProtection5HoursLeft");
			ScheduleNoviceProtection(user, NoviceProtection1HourLeft, TimeSpan.FromHours(1), "notification-NoviceProtection1HourLeft");

			// Date is midnight of the normalization day, so AddHours(47) lands at 23:00 of the
			// following day.
			if (AppModel.Settings.Features.LoyaltyProgramEnabled)
				Schedule(NotificationTypeId.LoyaltyProgramExpired, LoyaltyProgramExpired, utcNow.Date.AddHours(47), "notification-LoyaltyProgramExpired");

			// Only within 7 calendar days of registration, compared by date, and only for users
			// with a map position; fires at the next midnight.
			if ((utcNow.Date - user.Stats.RegistratinTime.Date).Days <= 7 && user.MapPos != null)
				Schedule(NotificationTypeId.AddedNewRaidLocations, AddedNewRaidLocations, utcNow.Date.AddHours(24), "notification-AddedNewRaidLocations");

			// Quest and building notifications are planned by those models themselves.
			user.Quests.ScheduleQuestNotification();
			user.Sector.ScheduleBuildingsNotification();
		}

		/// <summary>
		/// Fires timeLeft before novice protection ends, counted as NoviceUserDays from
		/// registration. With 5 days, the 10-hour warning lands 4 days 14 hours after registration,
		/// and times already past are discarded by Schedule.
		/// </summary>
		private void ScheduleNoviceProtection(UserReadGuard user, int id, TimeSpan timeLeft, string localizationKey)
		{
			var protection = TimeSpan.FromDays(StaticData.Current.NoviceUserDays);
			var time = user.Stats.RegistratinTime.Add(protection - timeLeft);
			Schedule(NotificationTypeId.NoviceProtection, id, time, localizationKey);
		}
	}
}
