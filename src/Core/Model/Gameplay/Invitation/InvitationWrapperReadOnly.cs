/*
 * Read access to a user's invitation data and the construction-block progress derived from it.
 * Block totals combine the user's unspent ConstructionBlocks with the per-level prices of the
 * scene object of type 850. GetMaxConstructionBlocks sums every level price from static data,
 * GetAllConstructionBlocks sums the prices of levels already reached plus the balance, and the two
 * public queries compare the two.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Gameplay.Users.Data;

namespace Assets.Core.Model.Gameplay.Invitation
{
    public abstract class InvitationWrapperReadOnly
    {
        protected readonly UserGameData GameData;

        protected InvitationWrapperReadOnly(Users.User user)
        {
            GameData = user.GameData.MustBeUpdatable();
        }

        public ReadOnlyCollection<SocialInvitation> AcceptedInvitations
        {
            get
            {
                // Expects InvitationData to be present; a null list yields an empty read-only
                // collection rather than null.
                var acceptedInvitations = GameData.InvitationData.AcceptedInvitations;
                return acceptedInvitations != null
                    ? acceptedInvitations.AsReadOnly()
                    : new ReadOnlyCollection<SocialInvitation>(new SocialInvitation[0]);
            }
        }

        public ReadOnlyCollection<SocialInvitation> ReachedLevelInvitations
        {
            get
            {
                var reachedLevelInvitations = GameData.InvitationData.ReachedLevelInvitations;
                return reachedLevelInvitations != null
                    ? reachedLevelInvitations.AsReadOnly()
                    : new ReadOnlyCollection<SocialInvitation>(new SocialInvitation[0]);
            }
        }

        public bool HasData
        {
            get
            {
                return GameData.InvitationData != null;
            }
        }

        public int ConstructionBlocks
        {
            get
            {
                return !HasData
                    ? 0
                    : GameData.InvitationData.ConstructionBlockCount;
            }
        }

        public bool IsMaxConstructionBlocks()
        {
            var leftConstructionBlocks = GetMaxConstructionBlocks();
            var upgradeConstructionBlocks = GetAllConstructionBlocks();
            
            // True when the object exists (total is not -1) and its total is still below the
            // maximum. For example, a total of 18 against a maximum of 35 gives true.
            return 
                upgradeConstructionBlocks >= 0 
             && upgradeConstructionBlocks < leftConstructionBlocks;
        }

        public int GetLeftConstructionBlocks()
        {
            var maxConstructionBlocks = GetMaxConstructionBlocks();
            var allConstructionBlocks = GetAllConstructionBlocks();
            var leftConstructionBlocks = maxConstructionBlocks - allConstructionBlocks;

            // Clamped at zero. With no such object the total is -1, so left becomes max + 1; a
            // maximum of 35 gives 36.
            return leftConstructionBlocks >= 0 
                ? leftConstructionBlocks 
                : 0;
        }

        int GetMaxConstructionBlocks()
        {
            var leftConstructionBlocksType = StaticData.GetObjectType(850);
            if (leftConstructionBlocksType == null)
            {
                return 0;
            }
            // Sums over all levels; the method returns 0 when static data lacks the type.
            return leftConstructionBlocksType.SaleableInfo.LevelInfos.Sum(levelInfo => levelInfo.ConstructionBlockPrice);
        }

        int GetAllConstructionBlocks()
        {
            var upgradeConstructionBlocks = GameData.Sector.SectorScene.SceneObjects
                .FirstOrDefault(b => b.TypeId == 850);
            if (upgradeConstructionBlocks == null)
            {
                // -1 marks that the object is absent, distinct from a real total of 0.
                return -1;
            }
            // A level under upgrade counts as reached. Example: level 2, not in progress, prices
            // 5, 10, 20 and balance 3 give 3 + 5 + 10 = 18.
            var level = upgradeConstructionBlocks.InProgress ? upgradeConstructionBlocks.Level + 1 : upgradeConstructionBlocks.Level;
            var result = ConstructionBlocks;
            for (var i = 0; i < level; i++)
            {
                result += upgradeConstructionBlocks.Type.SaleableInfo.LevelInfos[i].ConstructionBlockPrice;
            }

            return result;
        }
    }
}
