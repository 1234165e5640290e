/*
 * Runs the quest boost flow for one troops order, filling the same base-class hooks as the
 * scene-object variant. The price comes from the shop's instant troops order price, and the boost
 * type is fixed to the troops queue. A successful free boost returns to the previous form instead
 * of refreshing this one.
 */
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Common.SceneObjects.Info;
using Assets.Core.Model.Gameplay.Quests.Data;
using Assets.Core.Model.Gameplay.Shop.Commands;
using Assets.Core.Model.Gameplay.Troops;
using Assets.Core.Model.Network.GameServer;
using Assets.Core.ViewModel;
using Assets.Mobile.ViewModel.Base.Forms.Boost;

namespace Assets.Mobile.ViewModel.Base.Forms.Quests
{
    public class TroopsOrderQuestBoostContext : QuestBoostBaseContext
    {
        private UserRef<TroopsOrder> _troopsOrderRef;

        public TroopsOrderQuestBoostContext(UserRef<TroopsOrder> troopsOrderRef, UserRef<QuestState> questStateRef, 
            int requiredObjectsAmount) : base(questStateRef, requiredObjectsAmount)
        {
            _troopsOrderRef = troopsOrderRef;
        }

        protected override ConstructionObjInfo GetConstructionInfo(UserReadGuard user)
        {
            return _troopsOrderRef.IsNull ? null : _troopsOrderRef.Get(user).ConstructionInfo;
        }

        protected override Resources GetBoostPrice(UserReadGuard user)
        {
            if (_troopsOrderRef.IsNull) return null;

            var order = _troopsOrderRef.Get(user);
            return user.Shop.GetInstantTroopsOrderPrice(order);
        }

        protected override BoostTypeId? GetBoostTypeId()
        {
            // Fixed value that does not depend on the order reference, so it is returned even when
            // the reference is empty.
            return BoostTypeId.InstantTroopsQueue;
        }

        protected override void CallFreeBoostCmd(BoostTypeId boostTypeId)
        {
            BuyBoostCmd boostCmd = new BuyTroopsOrderBoostCmd(_troopsOrderRef);
            boostCmd.IfOk(cmd =>
            {                
                // On success the form navigation goes back to the previously open form.
                AppViewModel.Forms.OpenPrevious();
            }).Execute();
        }

        protected override BuyBoostCmd GetBuyBoostCmd(Resources boostPrice, BoostTypeId boostTypeId)
        {
            // Both arguments are ignored; only the emptiness of the order reference decides
            // whether a command is returned.
            return _troopsOrderRef.IsNull ? null : new BuyTroopsOrderBoostCmd(_troopsOrderRef);
        }

        protected override BoostContext.State GetBoostContextState()
        {
            return _troopsOrderRef.IsNull ? null : new BoostContext.State(_troopsOrderRef);
        }
    }
}
