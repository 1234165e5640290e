/*
 * Provides a read-only view of a player's contacts: friends, mates, enemies, clan enemies and
 * favorite users, plus the sets of user, alliance and location ids the player has come across. The
 * constructor captures the user's game data sections once, and each query reads them again on
 * every call, with no caching. GetKnownUserIds, GetKnownAllianceIds and GetKnownLocationIds gather
 * ids from contact lists, the message repository, world units and invitations into hash sets, so
 * duplicates collapse. The same id fields feed both users and locations: AddUserId keeps
 * non-negative values and AddLocationId keeps negative ones negated, so a SectorUserId of -42
 * yields location 42 and no user.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Core.Model.Common.Events;
using Assets.Core.Model.Gameplay.Alliances.Data;
using Assets.Core.Model.Gameplay.Invitation;
using Assets.Core.Model.Gameplay.Map;
using Assets.Core.Model.Gameplay.Messages.Data;
using Assets.Core.Model.Gameplay.Ratings;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Gameplay.Technologies;
using Assets.Core.Model.Gameplay.Troops;
using Assets.Core.Model.Gameplay.Units;
using Assets.Core.Model.Gameplay.Users;
using Assets.Core.Model.Gameplay.Users.Data;

namespace Assets.Core.Model.Gameplay.Misc
{
    /// <summary>
    /// Subclasses are given the shared data sections and the wrapper through the protected fields.
    /// </summary>
    public abstract class KnownUserWrapperReadOnly
    {
		public enum ContactsFilter
		{
			All,
			Friends,
			Enemies,
		}

		#region Common

		protected readonly UserGameData GameData;
		protected readonly KnownUsersData KnownUsersData;
		protected readonly DrawingArchive DrawingArchive;
		protected readonly UserWorldData WorldData;
		protected readonly UserMessageData MessageData;
		protected readonly UserAllianceData AllianceData;
		/// <summary>
		/// Pending favorite changes; GetChangedFavoriteUsers hands them out and empties the list.
		/// </summary>
		protected readonly List<FavoriteUser> ChangedFavoriteUsers;
		protected readonly UserWrapper User;

		public UserEvent OnContactsChanged = new UserEvent("KnownUsers.OnContactsChanged");
		public UserEvent OnFavoriteUsersChanged = new UserEvent("KnownUsers.OnFavoriteUsersChanged");

		/// <summary>
		/// Each data section passes through MustBeUpdatable before it is stored; the wrapper is
		/// kept for access to messages and the alliance city.
		/// </summary>
		protected KnownUserWrapperReadOnly(User user, UserWrapper userWrapper)
		{
			User = userWrapper;
			GameData = user.GameData.MustBeUpdatable();
			KnownUsersData = user.GameData.KnownUsersData.MustBeUpdatable();
			DrawingArchive = user.GameData.DrawingArchive.MustBeUpdatable();
			WorldData = user.GameData.WorldData.MustBeUpdatable();
			MessageData = user.GameData.MessageData.MustBeUpdatable();
			AllianceData = user.GameData.AllianceData.MustBeUpdatable();
			ChangedFavoriteUsers = new List<FavoriteUser>();
		}

		#endregion

		#region Favorites

		/// <summary>
		/// Returns the first entry with a matching id, or null when the list is missing or has no
		/// match.
		/// </summary>
		public FavoriteUser GetFavoriteUser(long userId)
		{
			return KnownUsersData.FavoriteUsers != null
				? KnownUsersData.FavoriteUsers.FirstOrDefault(u => u.UserId == userId)
				: null;
		}

		public int ExtraFavoriteUsersCount { get { return KnownUsersData.ExtraFavoriteUsersCount; } }

		/// <summary>
		/// Returns null rather than an empty array when nothing is pending, and clears the list
		/// after copying, so a second call right after the first returns null.
		/// </summary>
		public FavoriteUser[] GetChangedFavoriteUsers()
		{
			if (ChangedFavoriteUsers.Count == 0)
			{
				return null;
			}

			var result = ChangedFavoriteUsers.ToArray();
			ChangedFavoriteUsers.Clear();

			return result;
		}

		/// <summary>
		/// Union removes duplicates, so a user who is both a friend and a mate appears once, and a
		/// missing list counts as empty; a filter value outside the three cases returns null.
		/// </summary>
		public IEnumerable<long> FilterContacts(ContactsFilter filter)
		{
			switch (filter)
			{
				case ContactsFilter.All:
					return (KnownUsersData.FriendUserIds ?? Enumerable.Empty<long>())
							.Union(KnownUsersData.MateUserIds ?? Enumerable.Empty<long>())
							.Union(KnownUsersData.EnemyUserData != null ? KnownUsersData.EnemyUserData.Select(d => d.UserId) : Enumerable.Empty<long>())
							.Union(KnownUsersData.ClanEnemyUserIds ?? Enumerable.Empty<long>());
				case ContactsFilter.Enemies:
					return (KnownUsersData.EnemyUserData != null ? KnownUsersData.EnemyUserData.Select(d => d.UserId) : Enumerable.Empty<long>())
							.Union(KnownUsersData.ClanEnemyUserIds ?? Enumerable.Empty<long>());
				case ContactsFilter.Friends:
					return (KnownUsersData.FriendUserIds ?? Enumerable.Empty<long>())
							.Union(KnownUsersData.MateUserIds ?? Enumerable.Empty<long>());
				default:
					return null;
			}
		}

		/// <summary>
		/// All, and any other value, accepts every id.
		/// </summary>
		public bool UserIdValidForFilter(long userId, ContactsFilter filter)
		{
			switch (filter)
			{
				case ContactsFilter.Enemies:
					return IsEnemy(userId) || IsClanEnemy(userId);
				case ContactsFilter.Friends:
					return IsFriend(userId) || IsMate(userId);
				default:
					return true;
			}
		}

		/// <summary>
		/// Filters by contact kind, sorts by TypeId, then drops types not in _enabledTypes, so
		/// Removed entries never appear; OrderBy is stable, so entries of the same type keep their
		/// list order.
		/// </summary>
		public IEnumerable<FavoriteUser> GetFavouriteUsers(ContactsFilter filter)
		{
			if (KnownUsersData == null || KnownUsersData.FavoriteUsers == null)
			{
				return Enumerable.Empty<FavoriteUser>();
			}

			var toShow = KnownUsersData.FavoriteUsers
				.Where(fu => UserIdValidForFilter(fu.UserId, filter))
				.ToList();

			var ordered = toShow.OrderBy(u => u.TypeId).ToList();

			return ordered.Where(u => IsTypeEnabled(u.TypeId)).ToList();
		}

		/// <summary>
		/// Extra slots are added to the static base limit; for example 3 extra and a base of 20
		/// give 23.
		/// </summary>
		public int FavoriteUsersCurrentLimit
		{
			get { return ExtraFavoriteUsersCount + StaticData.Current.KnownUsersData.FavoriteUsersLimit; }
		}

		/// <summary>
		/// Only non-Removed entries count toward the limit, and a user already present among them
		/// returns true at once even when the list is full. With a limit of 2 and two other active
		/// favorites, count ends at 2 and 2 &lt; 2 gives false.
		/// </summary>
		public bool CanAddFavoriteUser(long userId)
		{
			var users = KnownUsersData.FavoriteUsers ?? new List<FavoriteUser>();
			var count = 0;
			
			foreach (var user in users)
			{
				if (user.TypeId != FavoriteUserTypeId.Removed)
				{
					if (user.UserId == userId)
					{
						return true;
					}

					count++;
				}
			}


			return count < FavoriteUsersCurrentLimit;
		}

		#endregion

		public List<long> GetKnownUserIds()
		{
			var result = new HashSet<long>();

			// Ids from these lists go in through AddIds, which applies no sign check, unlike
			// AddUserId below.
			AddIds(result, DrawingArchive.ClicksForUserIds);
			AddIds(result, DrawingArchive.ClicksFromUserIds);
			AddIds(result, KnownUsersData.FriendUserIds);
			AddIds(result, KnownUsersData.MateUserIds);
			AddIds(result, KnownUsersData.ClanEnemyUserIds);

			if (KnownUsersData.EnemyUserData != null)
			{
				AddIds(result, KnownUsersData.EnemyUserData.Select(user => user.UserId));
			}

			if (KnownUsersData.FavoriteUsers != null)
			{
				AddIds(result, KnownUsersData.FavoriteUsers.Select(user => user.UserId));
			}

			if (MessageData.BlackList != null)
			{
				AddIds(result, MessageData.BlackList);
			}

			// Every message contributes its referenced, sender and recipient ids, plus battle
			// participants, rating winners and other ids it names; AddUserId drops negative
			// values, which are location ids.
			foreach (var message in User.Messages.Repository.Messages)
			{
				if (message.Header.RefUserId.HasValue)
				{
					AddUserId(result, message.Header.RefUserId.Value);
				}

				if (message.Body.UserIdFrom.HasValue)
				{
					AddUserId(result, message.Body.UserIdFrom.Value);
				}

				if (message.Body.UserIdTo.HasValue)
				{
					AddUserId(result, message.Body.UserIdTo.Value);
				}

				if (message.Body.BattleResult != null)
				{
					AddUserId(result, message.Body.BattleResult.SectorUserId);
					AddUserId(result, message.Body.BattleResult.AttackerUserId);
					AddUserId(result, message.Body.BattleResult.DefenderUserId);

					if (message.Body.BattleResult.Supporters != null)
					{
						foreach (var supporter in message.Body.BattleResult.Supporters)
						{
							AddUserId(result, supporter.UserId);
						}
					}
				}

				if (message.Body.RatingWinners != null)
				{
					// Winners from every group in Tops are flattened into one sequence.
					foreach (var item in message.Body.RatingWinners.Tops.SelectMany(pair => pair.Value))
					{
						AddUserId(result, item.EntityId);
					}
				}

				// Only a positive changed-user id is added.
				if (message.Body.ChangedUserId.HasValue && (message.Body.ChangedUserId ?? 0) > 0)
				{
					AddUserId(result, message.Body.ChangedUserId.Value);
				}

				// An initiator of zero is skipped.
				if (message.Body.AllianceCityMessageInfo != null && message.Body.AllianceCityMessageInfo.UserInitiator != 0)
				{
					AddUserId(result, message.Body.AllianceCityMessageInfo.UserInitiator);
				}
			}

			// The owner is always added, but the target only when the unit targets a user or
			// location.
			foreach (var unit in WorldData.Units)
			{
				AddUserId(result, unit.OwnerUserId);
				
				if (unit.TargetTypeId == MapObjectTypeId.UserOrLocation)
				{
					AddUserId(result, unit.TargetUserId);
				}
			}

			if (GameData.InvitationData != null)
			{
				// Invitations without a user id are skipped.
				if (GameData.InvitationData.AcceptedInvitations != null)
					AddIds(result, GameData.InvitationData.AcceptedInvitations.Where(i => i.UserId.HasValue).Select(i => i.UserId.Value));
				if (GameData.InvitationData.ReachedLevelInvitations != null)
					AddIds(result, GameData.InvitationData.ReachedLevelInvitations.Where(i => i.UserId.HasValue).Select(i => i.UserId.Value));
			}

			// The player's own id is removed so they never appear among their known users.
			result.Remove(AppModel.UserId);
			return result.ToList();
		}

		/// <summary>
		/// A null sequence is ignored.
		/// </summary>
		private void AddIds(HashSet<long> ids, IEnumerable<long> added)
		{
			if (added != null)
			{
				foreach (var id in added)
				{
					ids.Add(id);
				}
			}
		}

		/// <summary>
		/// Keeps only non-negative ids; negative values are handled by AddLocationId instead.
		/// </summary>
		private void AddUserId(HashSet<long> ids, long id)
		{
			if (id >= 0)
			{
				ids.Add(id);
			}
		}

		/// <summary>
		/// Returns an empty list when there is no alliance data; otherwise includes the player's
		/// own alliance, pending invitations and requests, and the alliances named in messages and
		/// battle results.
		/// </summary>
		public List<long> GetKnownAllianceIds()
		{
			if (AllianceData == null)
			{
				return new List<long>();
			}

			var result = new HashSet<long>();

			if (AllianceData.AllianceId.HasValue)
			{
				result.Add(AllianceData.AllianceId.Value);
			}

			foreach (var invitation in AllianceData.Invitations)
			{
				result.Add(invitation.AllianceId);
			}

			foreach (var request in AllianceData.Requests)
			{
				result.Add(request.AllianceId);
			}

			foreach (var message in User.Messages.Repository.Messages)
			{
				if (message.Body.AllianceId.HasValue)
				{
					result.Add(message.Body.AllianceId.Value);
				}

				if (message.Body.BattleResult != null)
				{
					if (message.Body.BattleResult.DefenderAllianceId.HasValue)
					{
						result.Add(message.Body.BattleResult.DefenderAllianceId.Value);
					}

					if (message.Body.BattleResult.AttackerAllianceId.HasValue)
					{
						result.Add(message.Body.BattleResult.AttackerAllianceId.Value);
					}
				}
			}

			return result.ToList();
		}

		/// <summary>
		/// Walks the same message fields as GetKnownUserIds but keeps only negative ids. Unit
		/// targets are added here whatever the target type.
		/// </summary>
		public List<long> GetKnownLocationIds()
		{
			var result = new HashSet<long>();

			foreach (var message in User.Messages.Repository.Messages)
			{
				if (message.Header.RefUserId.HasValue)
				{
					AddLocationId(result, message.Header.RefUserId.Value);
				}

				if (message.Body.UserIdFrom.HasValue)
				{
					AddLocationId(result, message.Body.UserIdFrom.Value);
				}

				if (message.Body.UserIdTo.HasValue)
				{
					AddLocationId(result, message.Body.UserIdTo.Value);
				}

				if (message.Body.BattleResult != null)
				{
					AddLocationId(result, message.Body.BattleResult.SectorUserId);
					AddLocationId(result, message.Body.BattleResult.AttackerUserId);
					AddLocationId(result, message.Body.BattleResult.DefenderUserId);
				}
			}

			foreach (var unit in WorldData.Units)
			{
				AddLocationId(result, unit.OwnerUserId);
				AddLocationId(result, unit.TargetUserId);
			}

			// The alliance city id also passes through AddLocationId, so it counts only when
			// negative.
			if (User.Alliance.City.Id.HasValue)
			{
				AddLocationId(result, User.Alliance.City.Id.Value);
			}

			return result.ToList();
		}

		/// <summary>
		/// Negates negative ids, for example -42 becomes 42; zero and positive ids are ignored.
		/// </summary>
		private static void AddLocationId(HashSet<long> ids, long id)
		{
			if (id < 0)
			{
				ids.Add(-id);
			}
		}

		public bool IsFriend(long userId)
		{
			return KnownUsersData.FriendUserIds != null && KnownUsersData.FriendUserIds.Contains(userId);
		}

		public bool IsMate(long userId)
		{
			return KnownUsersData.MateUserIds != null && KnownUsersData.MateUserIds.Contains(userId);
		}

		public bool IsEnemy(long userId)
		{
			return KnownUsersData.EnemyUserData != null && KnownUsersData.EnemyUserData.Exists(d => d.UserId == userId);
		}

		/// <summary>
		/// Reads a separate incoming-enemy list that the contact filters and known-id queries never
		/// consult.
		/// </summary>
		public bool IsIncomingEnemy(long userId)
		{
			return KnownUsersData.IncomeEnemyUserData != null && KnownUsersData.IncomeEnemyUserData.Exists(d => d.UserId == userId);
		}

		public bool IsClanEnemy(long userId)
		{
			return KnownUsersData.ClanEnemyUserIds != null && KnownUsersData.ClanEnemyUserIds.Contains(userId);
		}

		/// <summary>
		/// Favorite types that GetFavouriteUsers shows; Removed is not among them.
		/// </summary>
		private readonly FavoriteUserTypeId[] _enabledTypes = new[]
		{
			FavoriteUserTypeId.Robbery,
			FavoriteUserTypeId.Intelligence,
			FavoriteUserTypeId.Revenge,
			FavoriteUserTypeId.Cooperation,
			FavoriteUserTypeId.Info,
		};

		/// <summary>
		/// Linear scan over the small _enabledTypes array.
		/// </summary>
		public bool IsTypeEnabled(FavoriteUserTypeId typeId)
		{
			for (var i = 0; i < _enabledTypes.Length; ++i)
			{
				if (typeId == _enabledTypes[i])
				{
					return true;
				}
			}
			return false;
		}

	}
}
