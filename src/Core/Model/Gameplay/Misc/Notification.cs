/*
 * Data carried by a UI notification: a type, an object id and optional payload fields.
 */
using System.Collections.Generic;
using Assets.Core.Model.Gameplay.Achievements;
using Assets.Core.Model.Gameplay.Common;

namespace Assets.Core.Model.Gameplay.Misc
{
	public class Notification
	{
		public Notification(long id, UiNotificationTypeId typeId)
		{
			ObjectId = id;
			TypeId = typeId;
		}

		public long ObjectId { get; private set; }
		public UiNotificationTypeId TypeId { get; private set; }

		public Resources Resources { get; set; }
		public List<int> SelectedBonuses { get; set; }
		public UserPrize Prize { get; set; }
		public string Message { get; set; }
		public AllianceAchievementTypeId AllianceAchievementTypeId { get; set; }
	}

	public class Notification<T> : Notification where T : class, IUpdatable<T>
	{
		/// <summary>
		/// The generic form always uses ObjectId 0 and reaches its object through a UserRef bound
		/// to the user.
		/// </summary>
		public Notification(UserReadGuard user, T obj, UiNotificationTypeId typeId) : base(0, typeId)
		{
			Object = new UserRef<T>(user, obj);
		}

		public UserRef<T> Object { get; private set; }
	}
}
