/*
 * Gives read access to a user's clan lists, and the subclass edits them and raises OnChanged after
 * each edit. Readers treat a null Members list as empty, while every writer first calls InitIfNeed
 * so that both lists exist before it touches them.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Core.Model.Common.Events;
using Assets.Core.Model.Gameplay.Users;
using Assets.Core.Model.Gameplay.Users.Data;

namespace Assets.Core.Model.Gameplay.Clan
{
    public abstract class ClanWrapperReadOnly
    {
        protected UserGameData GameData;
        protected UserClanData ClanData;

        public UserEvent OnChanged = new UserEvent("ClanData.OnChanged");

        protected ClanWrapperReadOnly(User user)
        {
            GameData = user.GameData.MustBeUpdatable();
            ClanData = user.GameData.ClanData.MustBeUpdatable();
        }

        /// <summary>
        /// Only members whose State is Normal count as allies.
        /// </summary>
        public List<ClanMember> GetAllies()
        {
            return (ClanData.Members ?? Enumerable.Empty<ClanMember>()).Where(m => m.State == ClanMemberState.Normal).ToList();
        }

        public List<long> GetAlliesIds()
        {
            return GetAllies().Select(m => m.UserId).ToList();
        }

        public ClanMember GetMember(long userId)
        {
            return (ClanData.Members ?? Enumerable.Empty<ClanMember>()).FirstOrDefault(m => m.UserId == userId);
        }

    }

    public class ClanWrapper : ClanWrapperReadOnly
    {
        public ClanWrapper(User user) : base(user)
        {
        }

        public void AddMemeber(ClanMember member)
        {
            InitIfNeed();
            // Removing any entry with the same UserId first keeps one record per user, and the new
            // record goes to the end. OnChanged is enqueued twice: once inside RemoveMember and
            // once here.
            RemoveMember(member.UserId);
            ClanData.Members.Add(member);
            OnChanged.Enqueue();
        }

        public void RemoveMember(long memberId)
        {
            InitIfNeed();
            // For an unknown id, GetMember gives null and Remove finds nothing, yet OnChanged is
            // still enqueued.
            ClanData.Members.Remove(GetMember(memberId));
            OnChanged.Enqueue();
        }

        public void RemoveInvitation(long inviterUserId)
        {
            InitIfNeed();
            // Only the first invitation from that inviter is removed.
            ClanData.Invitations.Remove(ClanData.Invitations.FirstOrDefault(i => i.InviterUserId == inviterUserId));
            OnChanged.Enqueue();
        }

        private void InitIfNeed()
        {
            if (ClanData.Members == null)
                ClanData.Members = new List<ClanMember>();
            if (ClanData.Invitations == null)
                ClanData.Invitations = new List<ClanInvitation>();
        }
    }
}
