/*
 * Keeps the player's contact lists (mates, enemies, clan enemies, friends and favorites) in the
 * KnownUsersData held by the base class. UpdateOnUnitSent looks at a sent unit, finds the other
 * party and files that user as a mate or an enemy. AddMate and AddEnemy first take the id out of
 * both the mate and enemy lists, then insert it at the front and trim the list to its static-data
 * limit, so the most recent contacts are the ones kept. A favorite edit is applied at once to
 * FavoriteUsers and also recorded in ChangedFavoriteUsers, which ApplyFavoriteUsers can later
 * replay onto the stored list. Each change is announced through OnContactsChanged or
 * OnFavoriteUsersChanged.
 */
using System.Collections.Generic;
using Assets.Core.Model.Common;
using Assets.Core.Model.Common.Collections;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Misc;
using Assets.Core.Model.Gameplay.Quests.Completions;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Gameplay.Static.Data;
using Assets.Core.Model.Gameplay.Troops;
using Assets.Core.Model.Gameplay.Units;
using Assets.Core.Model.Gameplay.Users;

namespace Assets.Core.Model.Gameplay.Misc
{
	public class KnownUserWrapper : KnownUserWrapperReadOnly
	{
		public KnownUserWrapper(User user, UserWrapper userWrapper) : base(user, userWrapper)
		{
		}

		public void UpdateOnUnitSent(UserEditGuard user, Unit unit)
		{
			// The other party is the target's owner when this user sent the unit, and the sender
			// otherwise. For example, if user 5 sends to 9 the result is 9, and if 9 sends to 5
			// the result is also 9.
			long userId = (user.Id == unit.OwnerUserId) ? unit.TargetUserId : unit.OwnerUserId;
			// Negative ids and units aimed at raid locations leave every list unchanged.
			if (userId < 0 || unit.TargetTypeId == MapObjectTypeId.RaidLocation)
			{
				return;
			}

			// Only troop units in their forward-moving state whose target is not a location are
			// classified as mate or enemy.
			if (!unit.TargetIsLocation && unit.TroopsPayload != null && unit.StateMovingForward != null)
			{
				if (unit.TroopsPayload.Order == TroopsOrderId.Reinforcement)
				{
					// reinforcement, add as friend
					AddMate(userId);
				}
				else if (user.Id != userId)
				{
					// add attacked user as enemy
					AddEnemy(userId);
					AddClanEnemy(userId);
				}
			}

			// trading, add trader or customer of own offer as friend
			if (unit.TradingPayload != null && unit.TradingOfferPayload == null && unit.StateMovingForward != null)
			{
				AddMate(userId);
			}
		}

		public int ExtraFavoriteUsersCount
		{
			get { return KnownUsersData.ExtraFavoriteUsersCount; }
			set { KnownUsersData.ExtraFavoriteUsersCount = value; }
		}

		/// <summary>
		/// Applies the change to FavoriteUsers at once and records the same object in
		/// ChangedFavoriteUsers. A Removed entry is deleted from the list but stays in the change
		/// list marked Removed. A Removed request for an unknown id changes nothing.
		/// </summary>
		public void MarkFavoriteUser(UserEditGuard user, long userId, FavoriteUserTypeId typeId, string comment)
		{
			if (KnownUsersData.FavoriteUsers == null)
				KnownUsersData.FavoriteUsers = new List<FavoriteUser>();

			FavoriteUser favoriteUser = GetFavoriteUser(userId);

			if (typeId == FavoriteUserTypeId.Removed)
			{
				if (favoriteUser != null)
				{
					favoriteUser.TypeId = FavoriteUserTypeId.Removed;

					AddFavoriteUser(favoriteUser);
					KnownUsersData.FavoriteUsers.Remove(favoriteUser);
					OnFavoriteUsersChanged.Enqueue();
				}
			}
			else
			{
				if (favoriteUser != null)
				{
					favoriteUser.TypeId = typeId;
					favoriteUser.Comment = comment;

					AddFavoriteUser(favoriteUser);
					OnFavoriteUsersChanged.Enqueue();
				}
				else
				{
					var newFavoriteUser = new FavoriteUser { UserId = userId, TypeId = typeId, Comment = comment };

					AddFavoriteUser(newFavoriteUser);
					KnownUsersData.FavoriteUsers.Add(newFavoriteUser);
					OnFavoriteUsersChanged.Enqueue();
				}
			}

			// Runs on every call, including a Removed request for an id that has no entry.
			QuestCompletionByClient.TryComplete(user, QuestCompletionByClientCode.AddKnownUser);
		}

		/// <summary>
		/// Replays each recorded change onto FavoriteUsers: Removed deletes the stored entry, and
		/// any other type adds the entry or overwrites its type and comment. ChangedFavoriteUsers
		/// is not cleared here.
		/// </summary>
		public void ApplyFavoriteUsers()
		{
			if (ChangedFavoriteUsers.Count == 0)
				return;

			if (KnownUsersData.FavoriteUsers == null)
				KnownUsersData.FavoriteUsers = new List<FavoriteUser>();

			foreach (FavoriteUser favoriteUser in ChangedFavoriteUsers)
			{
				FavoriteUser known = GetFavoriteUser(favoriteUser.UserId);

				if (favoriteUser.TypeId == FavoriteUserTypeId.Removed)
				{
					if (known != null)
					{
						known.TypeId = FavoriteUserTypeId.Removed;									
						KnownUsersData.FavoriteUsers.Remove(known);
					}
				}
				else
				{
					if (known == null)
					{
						KnownUsersData.FavoriteUsers.Add(favoriteUser);
					}
					else
					{
						known.TypeId = favoriteUser.TypeId;
						known.Comment = favoriteUser.Comment;
					}
				}
			}

			// Raised once for the whole batch, not once per entry.
			OnFavoriteUsersChanged.Enqueue();
		}

		public void AddMate(long userId)
		{
			InitIfNeed();

			// A user who switches between mate and enemy is moved to the other list rather than
			// listed twice.
			RemoveUser(userId);

			KnownUsersData.MateUserIds.Insert(0, userId);

			// Shrink keeps the first entries, which are the newest. With a limit of 3, [d,c,b,a]
			// becomes [d,c,b].
			Shrink(KnownUsersData.MateUserIds, StaticData.Current.KnownUsersData.MatesLimit);

			OnContactsChanged.Enqueue();
		}

		public void AddEnemy(long userId)
		{
			InitIfNeed();

			RemoveUser(userId);

			// Enemy entries are stamped with the server clock, unlike the plain id lists.
			KnownUsersData.EnemyUserData.Insert(0, new KnownUser { UserId = userId, EditTime = AppModel.ServerTime.UtcNow });

			Shrink(KnownUsersData.EnemyUserData, StaticData.Current.KnownUsersData.EnemiesLimit);

			OnContactsChanged.Enqueue();
		}

		public void AddClanEnemy(long userId)
		{
			InitIfNeed();

			// Clan enemies are checked for duplicates only within their own list, so an id can
			// also appear in mates or enemies.
			RemoveClanEnemy(userId);

			KnownUsersData.ClanEnemyUserIds.Insert(0, userId);

			Shrink(KnownUsersData.ClanEnemyUserIds, StaticData.Current.KnownUsersData.ClanEnemiesLimit);

			OnContactsChanged.Enqueue();
		}

		public void RemoveClanEnemy(long userId)
		{
			InitIfNeed();

			KnownUsersData.ClanEnemyUserIds.Remove(userId);

			OnContactsChanged.Enqueue();
		}

		/// <summary>
		/// Keeps at most one pending change per user id, and the latest one replaces any earlier
		/// one. Passing the same instance again leaves the list as it is.
		/// </summary>
		public void AddFavoriteUser(FavoriteUser user)
		{
			FavoriteUser existing = ChangedFavoriteUsers.Find(x => x.UserId == user.UserId);

			if (ReferenceEquals(existing, user)) return;

			if (existing != null)
			{
				ChangedFavoriteUsers.Remove(existing);
			}

			ChangedFavoriteUsers.Add(user);
		}
		
		/// <summary>
		/// Creates any missing contact list. This must run before RemoveUser, which reads the mate
		/// and enemy lists directly. FavoriteUsers is set up separately by the favorite methods.
		/// </summary>
		private void InitIfNeed()
		{
			if (KnownUsersData.EnemyUserData == null)
				KnownUsersData.EnemyUserData = new List<KnownUser>();

			if (KnownUsersData.ClanEnemyUserIds == null)
				KnownUsersData.ClanEnemyUserIds = new List<long>();

			if (KnownUsersData.MateUserIds == null)
				KnownUsersData.MateUserIds = new List<long>();

			if (KnownUsersData.FriendUserIds == null)
				KnownUsersData.FriendUserIds = new List<long>();
		}

		private void RemoveUser(long userId)
		{
			KnownUsersData.MateUserIds.Remove(userId);
			KnownUsersData.EnemyUserData.RemoveAll(x=> x.UserId == userId);		
		}

		/// <summary>
		/// Removes every item from index limit onward. A limit of 0 empties the list.
		/// </summary>
		private static void Shrink<T>(List<T> userIds, int limit)
		{
			if (userIds.Count > limit)
				userIds.RemoveRange(limit, userIds.Count - limit);
		}

		public void SetFriendUserIds(IEnumerable<long> firendUserIds)
		{
			// Replaces the friend list with a new copy of the given sequence.
			KnownUsersData.FriendUserIds = new List<long>(firendUserIds);
		}

		/// <summary>
		/// Appends entries directly, without the per-id replacement that AddFavoriteUser performs.
		/// </summary>
		public void UndoPurgeModifiedUsers(FavoriteUser[] favoriteUser)
		{
			for (int i = 0; i < favoriteUser.Length; i++)
			{
				ChangedFavoriteUsers.Add(favoriteUser[i]);
			}
		}
	}
}
