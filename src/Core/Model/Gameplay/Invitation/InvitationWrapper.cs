/*
 * A writable view of invitation data that adds a ConstructionBlocks setter. The setter creates
 * InvitationData on the first write, so a value can be stored before any invitation data exists;
 * until then the getter returns 0.
 */
using Assets.Core.Model.Gameplay.Users.Data;

namespace Assets.Core.Model.Gameplay.Invitation
{
    public class InvitationWrapper : InvitationWrapperReadOnly
    {
        public InvitationWrapper(Users.User user)
            : base(user)
        {
        }

        public new int ConstructionBlocks
        {
            get
            {
                return base.ConstructionBlocks;
            }
            set
            {
                if (GameData.InvitationData == null)
                {
                    GameData.InvitationData = new UserInvitationData();
                }
                GameData.InvitationData.ConstructionBlockCount = value;
            }
        }
    }
}
