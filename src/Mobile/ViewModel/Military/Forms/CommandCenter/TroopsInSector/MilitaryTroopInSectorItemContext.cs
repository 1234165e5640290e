using Assets.Core.Model.Gameplay;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Forms.CommandCenter.TroopsInSector;

namespace Assets.Mobile.ViewModel.Military.Forms.CommandCenter.TroopsInSector
{
    /// <summary>
    /// Garrison row of an external building: Single is a unit of the user's own, Group a unit of
    /// another player. The row keeps its unit, so a click opens that unit's troops.
    /// </summary>
    public class MilitaryTroopInSectorItemContext : TroopInSectorItemContext
    {
        public readonly BoolProperty IsNeedTitle = new BoolProperty();

        public override void Set(UserReadGuard user, Params data)
        {
            base.Set(user, data);
            IsNeedTitle.Set(data.IsNeedTitle);

            if (data.CurrnentUnit == null)
            {
                return;
            }

            _unitId = data.CurrnentUnit.UnitId;
            OwnerId = data.CurrnentUnit.OwnerUserId;
            TargetId = data.CurrnentUnit.TargetUserId;
        }
    }
}
