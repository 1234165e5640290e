/*
 * Runs the quest boost flow for a single scene object. The base class is given a reference to that
 * object together with the quest state and the required amount, and it calls the overrides here to
 * read construction info, price an instant boost, choose a boost type and build the purchase
 * command. Each override checks the reference first, and an empty reference gives no price, type,
 * command or state. Only building and technology objects map to buy commands; troops get a boost
 * type but no command from either command path.
 */
using Assets.Core.Model;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Common.SceneObjects;
using Assets.Core.Model.Gameplay.Common.SceneObjects.Info;
using Assets.Core.Model.Gameplay.Quests.Data;
using Assets.Core.Model.Gameplay.Shop.Commands;
using Assets.Core.Model.Network.GameServer;
using Assets.Mobile.ViewModel.Base.Forms.Boost;

namespace Assets.Mobile.ViewModel.Base.Forms.Quests
{
    public class SoQuestBoostContext : QuestBoostBaseContext
    {
        private UserRef<SceneObject> _soUserRef;
            
        public SoQuestBoostContext(UserRef<SceneObject> requiredUserRef, UserRef<QuestState> questStateRef, 
            int requiredObjectsAmount) : base(questStateRef, requiredObjectsAmount)
        {
            _soUserRef = requiredUserRef;
        }

        protected override ConstructionObjInfo GetConstructionInfo(UserReadGuard user)
        {
            // Reads the construction info through the caller's read guard, so the caller controls
            // how long the user data stays locked.
            return _soUserRef.IsNull ? null : _soUserRef.Get(user).ConstructionInfo;
        }

        protected override Resources GetBoostPrice(UserReadGuard user)
        {
            if (_soUserRef.IsNull) return null;

            var building = _soUserRef.Get(user);
            return user.Shop.GetInstantObjectBoostPrice(building, false);
        }

        protected override BoostTypeId? GetBoostTypeId()
        {
            if (_soUserRef.IsNull)
            {
                return null;
            }

            SceneObject building;
            // No guard is passed in here, so this method opens its own and disposes it before the
            // type checks; only the object fetched inside the guard is used afterwards.
            using (UserReadGuard user = AppModel.ReadUser())
            {
                building = _soUserRef.Get(user);
            }

            // The checks run in the order building, technology, troops, and the first match wins;
            // an object matching none of them gets null.
            if (building.IsBuilding)
            {
                return BoostTypeId.InstantBuilding;
            }
            if (building.IsTechnology)
            {
                return BoostTypeId.InstantTechnology;
            }
            if (building.IsTroops)
            {
                return BoostTypeId.InstantTroopsQueue;
            }

            return null;
        }

        /// <summary>
        /// Builds the same command types as GetBuyBoostCmd and executes it at once; a successful
        /// result marks this context dirty.
        /// </summary>
        protected override void CallFreeBoostCmd(BoostTypeId boostTypeId)
        {
            BuyBoostCmd buyBoostCmd = null;
            if (!_soUserRef.IsNull)
            {
                switch (boostTypeId)
                {
                    case BoostTypeId.InstantBuilding:
                        buyBoostCmd = new BuyBuildingBoostCmd(_soUserRef);
                        break;
                    case BoostTypeId.InstantTechnology:
                        buyBoostCmd = new BuyTechnologyBoostCmd(_soUserRef);
                        break;
                }
            }

            // Troops types and an empty reference both leave the command null, so nothing is
            // executed.
            if (buyBoostCmd == null)
            {
                return;
            }

            buyBoostCmd.IfOk(cmd =>
            {
                MarkAsDirty();
            }).Execute();
        }

        /// <summary>
        /// The price argument plays no part in the choice; only the boost type picks the command,
        /// and any type except building or technology returns null.
        /// </summary>
        protected override BuyBoostCmd GetBuyBoostCmd(Resources boostPrice, BoostTypeId boostTypeId)
        {
            if (_soUserRef.IsNull)
            {
                return null;
            }
            
            switch (boostTypeId)
            {
                case BoostTypeId.InstantBuilding:
                    return new BuyBuildingBoostCmd(_soUserRef);
                case BoostTypeId.InstantTechnology:
                    return new BuyTechnologyBoostCmd(_soUserRef);
            }

            return null;
        }

        protected override BoostContext.State GetBoostContextState()
        {
            // The boost form state wraps the same object reference that this context holds.
            return _soUserRef.IsNull ? null : new BoostContext.State(_soUserRef);
        }
    }
}
