/*
 * Invitation state for a user, replaced wholesale by Update and fingerprinted by CalcHash, which
 * combines every field.
 */
using System.Collections.Generic;
using Assets.Core.Model.Gameplay.Users.Data;

namespace Assets.Core.Model.Gameplay.Invitation
{
    //неизменность всех полей этого класса — строгое требование!
    //только менять результирующее состояние, т.к. то как менялось состояние
    //в момент отправки игровой команды, неизвестно —обновления могут происходить в любой момент 
    public class UserInvitationData : IUpdatable<UserInvitationData>
    {
        [Json.Json("a")]
        public List<SocialInvitation> AcceptedInvitations;
        [Json.Json("r")]
        public List<SocialInvitation> ReachedLevelInvitations;
        [Json.Json("i")]
        public int InvitedUserCount;
        [Json.Json("e")]
        public bool EligibleForInvitationBonus;
        [Json.Json("l")]
        public bool InvitedByLink;
        [Json.Json("c")]
        public int ConstructionBlockCount;

        /// <summary>
        /// Overwrites every field with other's values. The two lists are assigned by reference, so
        /// both objects share the same list instances afterward; the user guard is not used.
        /// </summary>
        public void Update(UserEditGuard user, UserInvitationData other)
        {
            AcceptedInvitations = other.AcceptedInvitations;
            ReachedLevelInvitations = other.ReachedLevelInvitations;
            InvitedUserCount = other.InvitedUserCount;
            EligibleForInvitationBonus = other.EligibleForInvitationBonus;
            InvitedByLink = other.InvitedByLink;
            ConstructionBlockCount = other.ConstructionBlockCount;
        }

        /// <summary>
        /// Starts from InvitedUserCount and folds in each remaining field with the
        /// multiply-by-397-and-XOR step. Both lists are hashed through each SocialInvitation's
        /// value-based GetHashCode. Reordering these steps changes every resulting hash.
        /// </summary>
        public int CalcHash()
        {
            var result = InvitedUserCount;
            result = result * 397 ^ InvitedByLink.GetHashCode();
            result = result * 397 ^ EligibleForInvitationBonus.GetHashCode();
            result = result * 397 ^ AcceptedInvitations.CalcHash(c => c.GetHashCode());
            result = result * 397 ^ ReachedLevelInvitations.CalcHash(c => c.GetHashCode());
            result = result * 397 ^ ConstructionBlockCount.GetHashCode();
            return result;
        }
    }
}
