/*
 * Extends the member row with a local, toggleable return-attack permission flag. The flag is
 * hidden on the leader's row.
 */
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Alliances.Data;
using Assets.Core.ViewModel.Common.Contextes.Core;

namespace Assets.Mobile.ViewModel.Base.Forms.Embassy.Members
{
    /// <summary>
    /// This class does not override the Params-based Set, so that path fills only the base member
    /// fields and leaves PermissiontSet unchanged.
    /// </summary>
    public class MemberPermissionListItemContext : AllianceMembersListItemContext
    {
        public readonly BoolProperty PermissiontSet = new BoolProperty();
        public readonly BoolProperty ShowPermissionChecker = new BoolProperty();
        public long MemberId;

        public bool HasPermission { get { return PermissiontSet.Value; } }

        public virtual MemberPermissionListItemContext Set(UserReadGuard user, AllianceMember member, long allianceId, bool hasReturnAttackPermission)
        {
            // Runs the base member Set first and then adds the permission fields.
            var result = Set(user, member, allianceId);
            PermissiontSet.Set(hasReturnAttackPermission);
            ShowPermissionChecker.Set(member.RankId != AllianceMemberRankId.Leader);
            MemberId = member.UserId;
            // The base Set returns this, so the cast gives back the same object.
            return result as MemberPermissionListItemContext;
        }

        public void OnCheckClick()
        {
            // Only flips the local flag; no command is sent.
            PermissiontSet.Set(!PermissiontSet.Value);
        }
    }
}
