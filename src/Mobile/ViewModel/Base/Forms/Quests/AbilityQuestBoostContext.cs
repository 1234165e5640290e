/*
 * Connects the quest boost panel to one dragon ability. The base class asks for construction
 * progress, price, boost type and the buy command, and each answer comes from the ability
 * reference given to the constructor. When that reference is null, the construction info, price,
 * buy command and boost form state are all null, so the base class skips or hides the boost. The
 * boost type is returned even then. Prices come from the shop under the instant dragon ability
 * boost type, keyed by the ability's type id.
 */
using Assets.Core.Dependencies.Logging;
using Assets.Core.Model;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Common.SceneObjects;
using Assets.Core.Model.Gameplay.Common.SceneObjects.Info;
using Assets.Core.Model.Gameplay.Dragon.Data;
using Assets.Core.Model.Gameplay.Quests;
using Assets.Core.Model.Gameplay.Quests.Data;
using Assets.Core.Model.Gameplay.Shop.Commands;
using Assets.Core.Model.Network.GameServer;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Misc;
using Assets.Core.ViewModel.Common.Navigation;
using Assets.Mobile.ViewModel.Base.Controls.TrophyItems;
using Assets.Mobile.ViewModel.Base.Forms;
using Assets.Mobile.ViewModel.Base.Forms.Boost;
using Assets.Mobile.ViewModel.Base.Forms.Questinfo;
using static Assets.Mobile.ViewModel.Base.Forms.Questinfo.Trophies;
using Assets.Mobile.ViewModel.Base.Helpers;
using UnityEngine;
using Resources = Assets.Core.Model.Gameplay.Common.Resources;


namespace Assets.Mobile.ViewModel.Base.Forms.Quests
{
    public class AbilityQuestBoostContext : QuestBoostBaseContext
    {
        private readonly UserRef<Ability> _abilityUserRef;

        public AbilityQuestBoostContext(UserRef<Ability> abilityUserRef, UserRef<QuestState> questStateRef, int requiredObjectsAmount)
            :base(questStateRef, requiredObjectsAmount)
        {
            _abilityUserRef = abilityUserRef;
        }

        protected override ConstructionObjInfo GetConstructionInfo(UserReadGuard user)
        {
            // A null result makes UpdateBoostInfo return before touching any property, so the
            // panel keeps its earlier values.
            return _abilityUserRef.IsNull ? null : _abilityUserRef.Get(user).ConstructionInfo;
        }

        protected override Resources GetBoostPrice(UserReadGuard user)
        {
            if (_abilityUserRef.IsNull) return null;
            
            var ability = _abilityUserRef.Get(user);
            // The ability's type id is widened to long because the shop price lookup takes a boost
            // type plus a long object id.
            return user.Shop.GetInstantObjectPrice(BoostTypeId.InstantDragonAbility, (long)ability.TypeId);
        }

        protected override BoostTypeId? GetBoostTypeId()
        {
            // This does not depend on the reference, so OnBoostClick always gets past its type id
            // check for this class.
            return BoostTypeId.InstantDragonAbility;
        }

        protected override void CallFreeBoostCmd(BoostTypeId boostTypeId)
        {
            var cmd = new BuyAbilityBoostCmd(_abilityUserRef);
            // The context is marked dirty only when the command reports success.
            cmd.IfOk(c => MarkAsDirty()).Execute();
        }

        protected override BuyBoostCmd GetBuyBoostCmd(Resources boostPrice, BoostTypeId boostTypeId)
        {
            // Price and boost type are not used here; the command is built from the ability
            // reference alone.
            return _abilityUserRef.IsNull ? null : new BuyAbilityBoostCmd(_abilityUserRef);
        }

        protected override BoostContext.State GetBoostContextState()
        {
            if (_abilityUserRef.IsNull) return null;
            // The boost form receives this state when a paid boost is not forced.
            return new BoostContext.State(_abilityUserRef);
        }
    }
}
