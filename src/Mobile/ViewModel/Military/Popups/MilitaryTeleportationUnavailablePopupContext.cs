/*
 * Backs the popup shown when a teleport can't go ahead, letting the player teleport from it or,
 * with OnlyBuy set, only buy. Its State carries the target position, a callback and the OnlyBuy
 * flag into UseTeleportCmd.
 */
using System;
using Assets.Core.Model.Gameplay.Map;
using Assets.Core.Model.Gameplay.Map.Commands;
using Assets.Mobile.ViewModel.Base.Controls;
using Assets.Mobile.ViewModel.Base.Helpers;
using Assets.Mobile.ViewModel.Base.Popups;
using Assets.Core.ViewModel.Common.Contextes.Core;

namespace Assets.Mobile.ViewModel.Military.Popups
{
    public class MilitaryTeleportationUnavailablePopupContext : BaseTeleportationUnavailablePopupContext<MilitaryTeleportationUnavailablePopupContext.State>
    {
        public readonly BoolProperty OnlyBuy = new BoolProperty();

        protected override void Set()
        {
            base.Set();

            OnlyBuy.Set(CurrentState.OnlyBuy);
        }

        protected override void UseTeleportCmd()
        {
            // With OnlyBuy set the teleport command is skipped, but the callback below still runs.
            // A null MapPos makes the command's second argument true.
            if (!CurrentState.OnlyBuy)
            {
                var cmd = new TeleportV2Cmd(CurrentState.MapPos, CurrentState.MapPos == null);

                cmd.Execute();
            }

            if (CurrentState.OnUseACTeleportAction != null)
                CurrentState.OnUseACTeleportAction();
        }

        protected override bool ValidateMapPos()
        {
            // True only when no target position was given, as for the random teleport result
            // opened by the teleport action popup.
            return CurrentState.MapPos == null;
        }

        public class State : BaseState
        {
            public MapPos MapPos;
            public bool OnlyBuy;

            public State() { }

            public State(TeleportInfoType type, Action onUseTeleport = null, MapPos note = null, bool onlyBuy = false) : base(type)
            {
                MapPos = note;
                OnUseACTeleportAction = onUseTeleport;
                OnlyBuy = onlyBuy;
            }

            /// <summary>
            /// Leaves MapPos null and OnlyBuy false, and hands the callback to the base state.
            /// </summary>
            public State(Action onUseACTeleportAction) : base(onUseACTeleportAction) { }
        }
    }
}
