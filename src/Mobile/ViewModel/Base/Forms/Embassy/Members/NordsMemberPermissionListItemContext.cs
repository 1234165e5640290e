/*
 * Adds a second local flag for return-from-slot permission and fills it from Params before running
 * the permission Set.
 */
using Assets.Core.Model.Gameplay;
using Assets.Core.ViewModel.Common.Contextes.Core;

namespace Assets.Mobile.ViewModel.Base.Forms.Embassy.Members
{
    public class NordsMemberPermissionListItemContext : MemberPermissionListItemContext
    {
        public readonly BoolProperty ReturnFromSlotPermissiontSet = new BoolProperty();
        
        public override void Set(UserReadGuard user, Params data)
        {
            // Set before the base call, which fills the return-attack flag and member fields.
            ReturnFromSlotPermissiontSet.Set(data.HasReturnFromSlotPermission);
            base.Set(user, data.Member, data.AllianceId, data.HasReturnAttackPermission);
        }

        public void OnCheckReturnFromSlotClick()
        {
            ReturnFromSlotPermissiontSet.Set(!ReturnFromSlotPermissiontSet.Value);
        }
    }
}
