/*
 * Shows how many attack, recon and caravan squads are currently moving, against the limits from
 * the user's technologies, as "moving/limit" strings. Subscribe hooks unit state changes, and
 * Refresh rebuilds all three strings from the guarded user data.
 */
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Core.Model.Gameplay.Units;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;

namespace Assets.Mobile.ViewModel.Base.Controls.MainScene.Map
{
    public class GlobalMapSquadAmountContext : RefreshableContext
    {
        #region fields

        public readonly StringProperty AttackStringPropertyAmount = new StringProperty();
        public readonly StringProperty IntelligenceSquadAmount = new StringProperty();
        public readonly StringProperty TradingSquadAmount = new StringProperty();

        #endregion

        #region methods

        protected override void Subscribe(UserReadGuard user)
        {
            Subscriber.Enable<Unit>(user.Units.OnUnitStateChanged);
        }

        protected override void Refresh(UserReadGuard user)
        {
            // The limit is read once and used for all three strings. For example, 2 moving attacks
            // with an attack limit of 5 set the attack text to "2/5".
            MovingUnitCount globalSquadLimit = user.Technologies.GetMovingUnitCountLimit();
            AttackStringPropertyAmount.Set($"{user.Units.GetMovingAttacksCount()}/{globalSquadLimit.AttackCount}");
            IntelligenceSquadAmount.Set($"{user.Units.GetMovingReconCount()}/{globalSquadLimit.ReconCount}");
            TradingSquadAmount.Set($"{user.Units.GetMovingCaravansCount()}/{globalSquadLimit.CaravansCount}");
        }

        #endregion
    }
}
