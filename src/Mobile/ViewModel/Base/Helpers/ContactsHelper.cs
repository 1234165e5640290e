/*
 * Builds a user's contact id lists and favourite-user lists from their known-user data, narrowed
 * by a filter. All takes every group, Friends takes friends plus mates, and Enemies takes enemies
 * plus clan enemies. FilterContacts joins the id collections and treats a null collection as
 * empty. GetFavouriteUsers applies the same grouping to each favourite through
 * UserIdValidForFilter, keeps only types in a fixed allowed list, and orders the result by type
 * number.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Core.Model.Gameplay;

namespace Assets.Mobile.ViewModel.Base.Helpers
{
	static class ContactsHelper
	{
		public enum ContactsFilter
		{
			All = 0,
			Friends = 1,
			Enemies = 2
		}

		/// <summary>
		/// Union drops duplicate ids and runs lazily, when the result is enumerated. For example,
		/// friends {1, 2} and mates {2, 3} yield 1, 2, 3 in first-seen order. Enemy ids are taken
		/// from each enemy entry's UserId.
		/// </summary>
		public static IEnumerable<long> FilterContacts(UserReadGuard user, ContactsFilter filter)
		{
			switch (filter)
			{
				case ContactsFilter.All:
					var friends = user.KnownUsers.FriendUserIds ?? Enumerable.Empty<long>();
					var mates = user.KnownUsers.MateUserIds ?? Enumerable.Empty<long>();
					var enemies = user.KnownUsers.EnemyUserData != null ? user.KnownUsers.EnemyUserData.Select(d => d.UserId) : Enumerable.Empty<long>();
					var clanEnemies = user.KnownUsers.ClanEnemyUserIds ?? Enumerable.Empty<long>();
					return friends.Union(mates).Union(enemies).Union(clanEnemies);
				case ContactsFilter.Friends:
					var fr = user.KnownUsers.FriendUserIds ?? Enumerable.Empty<long>();
					var m = user.KnownUsers.MateUserIds ?? Enumerable.Empty<long>();
					return fr.Union(m);
				case ContactsFilter.Enemies:
					var e = user.KnownUsers.EnemyUserData != null ? user.KnownUsers.EnemyUserData.Select(d => d.UserId) : Enumerable.Empty<long>();
					var ce = user.KnownUsers.ClanEnemyUserIds ?? Enumerable.Empty<long>();
					return e.Union(ce);
				default:
					return null;
			}
		}

		/// <summary>
		/// Checks one id against the same groups FilterContacts joins. All, and any other value not
		/// matched here, accepts every id.
		/// </summary>
		public static bool UserIdValidForFilter(UserReadGuard user, long userId, ContactsFilter filter)
		{
			switch (filter)
			{
				case ContactsFilter.Enemies:
					return user.KnownUsers.IsEnemy(userId) || user.KnownUsers.IsClanEnemy(userId);
				case ContactsFilter.Friends:
					return user.KnownUsers.IsFriend(userId) || user.KnownUsers.IsMate(userId);
				default:
					return true;
			}
		}

		/// <summary>
		/// Favourite entries whose type is not in this array are dropped by GetFavouriteUsers.
		/// </summary>
		static readonly Core.Model.Gameplay.Misc.FavoriteUserTypeId[] _enabledTypes = new[]
        {
            Core.Model.Gameplay.Misc.FavoriteUserTypeId.Robbery,
            Core.Model.Gameplay.Misc.FavoriteUserTypeId.Intelligence,
            Core.Model.Gameplay.Misc.FavoriteUserTypeId.Revenge,
            Core.Model.Gameplay.Misc.FavoriteUserTypeId.Cooperation,
            Core.Model.Gameplay.Misc.FavoriteUserTypeId.Info
        };

		public static bool IsTypeEnabled(Core.Model.Gameplay.Misc.FavoriteUserTypeId typeId)
		{
			for (var i = 0; i < _enabledTypes.Length; i++)
			{
				if (typeId == _enabledTypes[i])
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// A null favourites collection yields an empty sequence. Otherwise ToList runs the
		/// filtering once, at call time. OrderBy is stable, so entries of the same type keep their
		/// stored order.
		/// </summary>
		public static IEnumerable<Core.Model.Gameplay.Misc.FavoriteUser> GetFavouriteUsers(UserReadGuard user, ContactsFilter filter)
		{
			if (user.KnownUsers.FavouriteUsers == null)
			{
				return Enumerable.Empty<Core.Model.Gameplay.Misc.FavoriteUser>();
			}

			return user.KnownUsers.FavouriteUsers
				.Where(fu => UserIdValidForFilter(user, fu.UserId, filter))
				.Where(u=>IsTypeEnabled(u.TypeId))
				.OrderBy(u => (int)u.TypeId).ToList();
		}
	}
}
