/*
 * Holds the user's contact lists as JSON fields: friend, mate, clan-enemy and enemy ids, plus
 * favorites with an extra favorite allowance. It implements IUpdatable so fresh data can replace
 * these lists and be compared by hash. Update takes the other instance's lists by reference, then
 * queues the favorite and contact change events on the guarded user's KnownUsers.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using Json;
namespace Assets.Core.Model.Gameplay.Misc
{
    public class KnownUsersData : IUpdatable<KnownUsersData>
    {
        [Json("u")]
        [UsedImplicitly]
        public List<long> FriendUserIds;

        [Json("f")]
        [UsedImplicitly]
        public List<long> MateUserIds;

        [Json("b")]
        [UsedImplicitly]
        public List<long> ClanEnemyUserIds;

        [Json("k")]
        [UsedImplicitly]
        public List<FavoriteUser> FavoriteUsers;

        [Json("a")]
        [UsedImplicitly]
        public int ExtraFavoriteUsersCount;

        [Json("n")]
        public List<KnownUser> EnemyUserData;

        [Json("i")]
        public List<KnownUser> IncomeEnemyUserData;

        #region IUpdatable<KnownUsersData> implementation

        public void Update(UserEditGuard user, KnownUsersData other)
        {
            // Lists are assigned, not copied, so this object and other share the same list
            // instances afterwards.
            FriendUserIds = other.FriendUserIds;
            MateUserIds = other.MateUserIds;
            EnemyUserData = other.EnemyUserData;
            ClanEnemyUserIds = other.ClanEnemyUserIds;
            FavoriteUsers = other.FavoriteUsers;
            ExtraFavoriteUsersCount = other.ExtraFavoriteUsersCount;
            IncomeEnemyUserData = other.IncomeEnemyUserData;

            // Both events are queued only after all seven fields are set, so nothing is signalled
            // on a half-updated object.
            user.KnownUsers.OnFavoriteUsersChanged.Enqueue();
            user.KnownUsers.OnContactsChanged.Enqueue();
        }

        public int CalcHash()
        {
            // Each list is folded in as (result * 397) ^ hash, and a null list contributes 0. With
            // every list null the result is ExtraFavoriteUsersCount multiplied by 397 six times,
            // wrapping on int overflow in the default unchecked context. The fold order matters,
            // so reordering these lines changes the hash.
            var result = ExtraFavoriteUsersCount;
            result = result * 397 ^ (MateUserIds == null ? 0 : UpdatableUtils.CalcHash(MateUserIds, null));
            result = result*397 ^ (EnemyUserData == null ? 0 : UpdatableUtils.CalcHash(EnemyUserData, null));
            result = result*397 ^ (IncomeEnemyUserData == null ? 0 : UpdatableUtils.CalcHash(IncomeEnemyUserData, null));
            result = result * 397 ^ (ClanEnemyUserIds == null ? 0 : UpdatableUtils.CalcHash(ClanEnemyUserIds, null));
            result = result * 397 ^ (FavoriteUsers == null ? 0 : UpdatableUtils.CalcHash(FavoriteUsers, null));
            result = result * 397 ^ (FriendUserIds == null ? 0 : UpdatableUtils.CalcHash(FriendUserIds, null));
            return result;
        }

        #endregion
    }
}
