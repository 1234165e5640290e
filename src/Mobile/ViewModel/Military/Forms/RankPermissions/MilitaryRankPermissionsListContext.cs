/*
 * Military list of alliance rank permissions: it fixes which permission types are shown and saves
 * at once whenever any permission changes.
 */
using Assets.Core.Model.Gameplay.Alliances.Data;
using Assets.Mobile.ViewModel.Base.Forms.RanksPermissions;

namespace Assets.Mobile.ViewModel.Military.Forms.RankPermissions
{
    public class MilitaryRankPermissionsListContext : RankPermissionsListContext
    {
        public MilitaryRankPermissionsListContext()
        {
        }

        protected override AlliancePermissionType[] PermissionsTypes
        {
            get
            {
                // A new array is built on every access, so callers never share or change a single
                // instance.
                return new[]
                       {
                           AlliancePermissionType.Statistics,
                           AlliancePermissionType.Antigen,
                           AlliancePermissionType.ChatModerator,
                           AlliancePermissionType.AllianceCity,
                           AlliancePermissionType.AttackHelpRequests,
                       };
            }
        }

        protected override void OnPermissionChange()
        {
            // Each change is saved at once. The user never has to confirm a batch of changes.
            SaveChanges();
        }
    }
}
