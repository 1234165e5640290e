/*
 * Wraps a BaseGlobalMapUnitContext as a child context for a unit popup on the global map, and
 * routes the popup's buttons to it. Set passes the popup state into the Context holder, and
 * EnableChildren enables that child. DisableChildren is empty here. Each button handler takes the
 * child from Context before closing the popup, then acts on that instance.
 */
namespace Assets.Mobile.ViewModel.Base.Popups.GlobalMap
{
    using Core;
    using Core.Model.Gameplay.Common.SceneObjectTypes.Info;
    using Core.Model.Gameplay.Locations.Towers;
    using Core.Model.Gameplay.Quests.Data;
    using Core.ViewModel;
    using Core.ViewModel.Common.Contextes;
    using Core.ViewModel.Common.Contextes.Core;
    using Core.ViewModel.Common.Misc;
    using Core.ViewModel.Common.Navigation;
    using Helpers;
    using Helpers.TroopsHelpers;
    using Controls.MainScene.Map;
    using Core.Model.Gameplay;
    using Core.Model.Gameplay.Alliances;
    using Core.Model.Gameplay.Common.SceneObjects;
    using Core.Model.Gameplay.Locations;
    using Core.Model.Gameplay.Map;
    using Core.Model.Gameplay.Static;
    using Core.Model.Gameplay.Users;
    using Core.Model.Gameplay.Users.Notes;
    using Core.Model.Network.GameServer;
    using Forms;
    using Forms.TroopsInfo;
    using Popups;
    using UnityEngine;

    public class GlobalMapUnitMenuContext : PopupContext<BaseGlobalMapUnitContext>
    {
        public readonly VariableContext<BaseGlobalMapUnitContext> Context = new VariableContext<BaseGlobalMapUnitContext>(null);

        protected override bool NullableState
        {
            get { return false; }
        }

        protected override void Set()
        {
            Context.SetValue(CurrentState);
        }

        protected override void DisableChildren()
        {
        }

        protected override void EnableChildren()
        {
            ((IContext)Context).Enable();
        }

        /// <summary>
        /// Caravans open nothing; the popup just closes. Any other unit type opens TroopsInfo
        /// filtered to moving troops of every kind. The filter is narrowed by the unit's owner,
        /// unit id, target and target type, and uses the state's TroopsOrderId with the dropdown
        /// filter turned off.
        /// </summary>
        public void OnShowTroops()
        {
            var context = Context.Value;
            ClosePopup();
            if (context.CurrentStaticState.Value.UnitType != BaseGlobalMapUnitContext.UnitType.Caravan)
            {
                AppViewModel.Forms.Open(FormType.TroopsInfo, new TroopsInfoContext.State
                {
                    FilterSettings = new TroopsFilterHelper.FilterSettings
                    {
                        OwnerId = context.OwnerUserId,
                        UnitId = context.UnitId,
                        TargetId = context.TargetId,
                        MapObjTypeId = context.TargetTypeId
                    },
                    Filter = new TroopsFilterHelper.Filter
                    {
                        CategoryFilter = TroopsFilterCategories.Moving,
                        KindIdfilter = TroopsKindId.All
                    },
                    OrderId = context.CurrentStaticState.Value.TroopsOrderId,
                    TurnOnDropDownFilter = false
                });
            }
        }

        /// <summary>
        /// Closes first, then hands off to the child's own OnShowTarget. OnShowEnemy follows the
        /// same pattern.
        /// </summary>
        public void OnShowTarget()
        {
            var context = Context.Value;
            ClosePopup();
            context.OnShowTarget();
        }

        public void OnShowEnemy()
        {
            var context = Context.Value;
            ClosePopup();
            context.OnShowEnemy();
        }

        public override void ClosePopup()
        {
            Close(true);
        }
    }
}
